using System.Collections.Specialized;
using System.Configuration;

namespace CyleTia.Client.Loader.Properties
{
	/// <summary>
	/// The user's own settings, kept in the per-user configuration file.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Dynamic { get; } = (Settings)Synchronized(new Settings());

		[UserScopedSetting]
		[DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
		public StringCollection MruList
		{
			get => (StringCollection)this[nameof(MruList)];
			set => this[nameof(MruList)] = value;
		}

		[UserScopedSetting]
		public string PreferredCulture
		{
			get => (string)this[nameof(PreferredCulture)];
			set => this[nameof(PreferredCulture)] = value;
		}

		[UserScopedSetting]
		[SettingsSerializeAs(SettingsSerializeAs.Xml)]
		public bool? AutoConnect
		{
			get => (bool?)this[nameof(AutoConnect)];
			set => this[nameof(AutoConnect)] = value;
		}

		/// <summary>
		/// The value of a setting in the previous version's file, read from the settings provider
		/// as the base class does on .NET; Mono's base class does not implement it.
		/// </summary>
		public new object GetPreviousVersion(string propertyName)
		{
			var property = Properties[propertyName];
			return ((IApplicationSettingsProvider)property.Provider).GetPreviousVersion(Context, property)?.PropertyValue;
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool UpgradeRequired
		{
			get => (bool)this[nameof(UpgradeRequired)];
			set => this[nameof(UpgradeRequired)] = value;
		}
	}
}
