using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace CyleTia.Client.Loader.Internal
{
	/// <summary>
	/// Behaviour when starting another instance of a single-instance application
	/// </summary>
	public enum MultiInstanceBehaviour
	{
		/// <summary>
		/// Activate the original instance.
		/// </summary>
		ActivateOriginal,
		/// <summary>
		/// Start anew and work independently.
		/// </summary>
		Independent
	}

	/// <summary>
	/// When running the CyleTia Loader, we want to prevent two processes from executing at the same time.
	/// </summary>
	public sealed class InstanceWatcher : IDisposable
	{
		readonly string _uniqueAppName;
		bool _isFirstInstance;
		bool _keepRunning;
		/// <summary>
		/// A named event shared across processes. Whichever process creates it first is the first
		/// instance.
		/// </summary>
		EventWaitHandle _synchronizationEvent;
		MemoryMappedFile _messageData;
		Thread _instanceActivationMonitorThread;

		/// <summary>
		/// Creates a new instance of <see cref="InstanceWatcher"/>
		/// </summary>
		/// <param name="applicationName">Unique name of application</param>
		public InstanceWatcher(string applicationName)
		{
			_uniqueAppName = "se.quatatro.cyletia." + applicationName;
			// If the event already exists, this process is a second instance and starts no monitor
			// thread.
			_synchronizationEvent = new EventWaitHandle(false, EventResetMode.AutoReset, _uniqueAppName, out _isFirstInstance);
			if (_isFirstInstance)
			{
				_keepRunning = true;
				_messageData = MemoryMappedFile.CreateOrOpen(_uniqueAppName + "::file", 65536);
				_instanceActivationMonitorThread = new Thread(InstanceMonitorThread);
				_instanceActivationMonitorThread.IsBackground = true;
				_instanceActivationMonitorThread.Name = nameof(InstanceWatcher) + ".MonitorThread";
				_instanceActivationMonitorThread.Start();
			}
		}

		/// <summary>
		/// Whether or not the application is the first instance
		/// </summary>
		public bool IsFirstInstance => _isFirstInstance;

		/// <summary>
		/// Activates the application.
		/// </summary>
		public void Activate()
		{
			Activate(null);
		}

		/// <summary>
		/// The event raised when an instance is re-activated.
		/// </summary>
		public event EventHandler<ActivateInstanceEventArgs> ActivateInstance;

		/// <summary>
		/// Activates the first (original) instance, with an optional message that can be received by any subscriber of the ActivateInstance event.
		/// </summary>
		/// <param name="message"></param>
		public void Activate(string message)
		{
			if (_synchronizationEvent == null)
				throw new ObjectDisposedException(nameof(InstanceWatcher));
			if (_isFirstInstance)
				return;
			// The message travels through a 64 KB named shared-memory block that the first instance
			// also holds open.
			_messageData = MemoryMappedFile.CreateOrOpen(_uniqueAppName + "::file", 65536);
			if (message != null)
			{
				using (var accessor = _messageData.CreateViewStream())
				{
					var writer = new BinaryWriter(accessor);
					writer.Write(message);
				}
			}
			// Wakes the first instance's monitor thread. With AutoReset, each Set releases a
			// single wait.
			_synchronizationEvent.Set();
		}

		void InstanceMonitorThread()
		{
			while (_keepRunning)
			{
				try
				{
					// Also woken by Dispose. The flag below tells a shutdown apart from an
					// activation.
					_synchronizationEvent.WaitOne();
					if (!_keepRunning)
						break; // Break out if triggered by Dispose()

					// An instance is activating using this application instance:
					string message = null;
					if (_messageData != null)
					{
						using (var accessor = _messageData.CreateViewStream())
						{
							var reader = new BinaryReader(accessor);
							message = reader.ReadString();
						}
					}
					// The event is raised on the monitor thread with a null sender, so UI handlers
					// must marshal to the UI thread.
					OnActivateInstance(new ActivateInstanceEventArgs(message));
				}
				catch (Exception)
				{
					if (System.Diagnostics.Debugger.IsAttached)
						System.Diagnostics.Debugger.Break();
				}
			}
		}

		public void Dispose()
		{
			if (_keepRunning)
			{
				_keepRunning = false; // Flag monitor thread for shutdown
				_synchronizationEvent.Set(); // Fire the signal to make the monitor thread exit the WaitOne call
				// Waits up to 500 ms for the thread to exit, then aborts it.
				if (!_instanceActivationMonitorThread.Join(500))
					_instanceActivationMonitorThread.Abort();
				_instanceActivationMonitorThread = null;
			}
			if (_synchronizationEvent != null)
			{
				_synchronizationEvent.Close();
				_synchronizationEvent = null;
			}
			_messageData?.Dispose();
		}

		void OnActivateInstance(ActivateInstanceEventArgs e)
		{
			if (ActivateInstance != null)
				ActivateInstance(null, e);
		}
	}

	public class ActivateInstanceEventArgs : EventArgs
	{
		public readonly string Message;

		public ActivateInstanceEventArgs()
		{
		}

		public ActivateInstanceEventArgs(string message)
		{
			Message = message;
		}
	}
}
