/*
 * Typed user-scope settings on ApplicationSettingsBase: each property reads and writes the value
 * stored under its own name. Every caller shares the Default instance, which is wrapped by
 * Synchronized. A value set here lasts between runs only once Save is called.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;

namespace Taldanor.Properties
{
	/// <summary>
	/// The user's settings, kept between runs.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the instance for use from more than one thread.
		/// </summary>
		static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string fontFamily
		{
			get { return (string)this["fontFamily"]; }
			set { this["fontFamily"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("800, 600")]
		public Size formSize
		{
			get { return (Size)this["formSize"]; }
			set { this["formSize"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0, 0")]
		public Point formLocation
		{
			get { return (Point)this["formLocation"]; }
			set { this["formLocation"] = value; }
		}

		/// <summary>
		/// The comma-separated widths that FileListView.GetColumn writes and SetColumn reads; empty
		/// means none is saved.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string fileListWidths
		{
			get { return (string)this["fileListWidths"]; }
			set { this["fileListWidths"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string fileListIndices
		{
			get { return (string)this["fileListIndices"]; }
			set { this["fileListIndices"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string voiceListWidths
		{
			get { return (string)this["voiceListWidths"]; }
			set { this["voiceListWidths"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string voiceListIndices
		{
			get { return (string)this["voiceListIndices"]; }
			set { this["voiceListIndices"] = value; }
		}

		/// <summary>
		/// Passed to the Recognizer that FileControl makes.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string configFile
		{
			get { return (string)this["configFile"]; }
			set { this["configFile"] = value; }
		}

		/// <summary>
		/// The File pane's recordings, one a line: path, hash, duration ticks, modified ticks and
		/// title, separated by tabs.
		/// </summary>
		[UserScopedSetting]
		public StringCollection fileList
		{
			get { return (StringCollection)this["fileList"]; }
			set { this["fileList"] = value; }
		}
	}
}
