using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Weys
{
	/// <summary>
	/// One mode of a skin: its image and where the capture area lies on it.
	/// </summary>
	public class SkinPiece
	{
		public String Name = "";
		public Point CaptureAreaOffset;
		public Size CaptureAreaSize;

		[XmlIgnore]
		public Bitmap SkinImage;

		/// <summary>
		/// The image as PNG, how it is kept in the skin file.
		/// </summary>
		[XmlElement("SkinImage")]
		public byte[] SkinImagePng
		{
			get
			{
				if (SkinImage == null)
				{
					return null;
				}
				System.IO.MemoryStream stream = new System.IO.MemoryStream();
				SkinImage.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
			set
			{
				SkinImage = new Bitmap(new System.IO.MemoryStream(value));
			}
		}

		[XmlIgnore]
		public Size SkinSize
		{
			get
			{
				return SkinImage.Size;
			}
		}
	}
}
