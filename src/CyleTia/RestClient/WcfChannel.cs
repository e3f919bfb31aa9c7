using System;
using System.ServiceModel;

namespace CyleTia.RestClient
{
	/// <summary>
	/// Owns a channel made by a channel factory: closes it on Dispose, or aborts it when it is
	/// faulted or the close fails.
	/// </summary>
	public sealed class WcfChannel<T> : IDisposable
	{
		public WcfChannel(T channel)
		{
			Channel = channel;
		}

		public T Channel { get; }

		public void SetOperationTimeout(TimeSpan timeout)
		{
			((IContextChannel)Channel).OperationTimeout = timeout;
		}

		public void Dispose()
		{
			var communicationObject = (ICommunicationObject)Channel;
			try
			{
				if (communicationObject.State == CommunicationState.Faulted)
					communicationObject.Abort();
				else
					communicationObject.Close();
			}
			catch
			{
				communicationObject.Abort();
			}
		}
	}
}
