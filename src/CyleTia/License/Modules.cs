/*
 * Turns the raw values of licence extensions into feature flags. Each module reads its value once,
 * in its constructor, and keeps the result in readonly fields.
 */
namespace CyleTia.License
{
	internal sealed class AvrModule
	{
		public readonly bool NativeAvr;
		public readonly string ExternControl;

		public AvrModule(long oidValue, string externControl)
		{
			NativeAvr = oidValue != 0L;
			ExternControl = externControl;
		}
	}

	internal sealed class RoomLightModule
	{
		public readonly bool LightControl;
		public readonly string LightControlType;

		public RoomLightModule(string oidValue)
		{
			// True for any value except the empty string.
			LightControl = oidValue != "";
			LightControlType = oidValue;
		}
	}

	internal sealed class MobileServicesModule
	{
		internal const long MOBILE_SERVICES = 0x000010;

		public readonly bool MobileServices;

		public MobileServicesModule(long oidValue)
		{
			// Tests a single bit: 0x30 gives true, 0x20 gives false.
			MobileServices = (oidValue & MOBILE_SERVICES) != 0L;
		}
	}

	/// <summary>
	/// Keeps the whole bit mask; the client reads the options it knows from it.
	/// </summary>
	internal sealed class ClientOptionsModule
	{
		public readonly long Options;

		public ClientOptionsModule(long oidValue)
		{
			Options = oidValue;
		}
	}
}
