/*
 * Reads and writes the program's settings as XML through XmlSerializer: Load builds a Settings
 * from the file at a path, and Save writes this object's public fields back. Each closes its
 * stream in a finally block, so the file is released even when serializing throws.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Weys
{
	/// <summary>
	/// The settings of Weys, kept in settings.xml, a file to edit by hand.
	/// </summary>
	public class Settings
	{
		public Point Position = new Point(0, 0);
		public String SkinFileName = "";
		public int SkinMode = 0;
		public Size DefaultCaptureSize = new Size(176, 220);
		public String DefaultSavePath = "./captures/";
		public String DefaultSaveFormat = "png";

		/// <summary>
		/// XmlIgnore keeps this path out of the file, so a loaded Settings holds "." until its
		/// caller sets it.
		/// </summary>
		[XmlIgnore]
		public String SettingFilePath = ".";

		public static Settings Load(String path)
		{
			System.IO.StreamReader reader = new System.IO.StreamReader(path);
			try
			{
				return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(reader);
			}
			finally
			{
				reader.Close();
			}
		}

		public void Save(String path)
		{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(path);
			try
			{
				new XmlSerializer(typeof(Settings)).Serialize(writer, this);
			}
			finally
			{
				writer.Close();
			}
		}
	}
}
