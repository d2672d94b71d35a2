using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Weys
{
	/// <summary>
	/// A phone skin: one self-contained XML file with the image of each of its modes (pieces).
	/// </summary>
	public class Skin
	{
		public String Name = "";
		public String Brand = "";
		public String ModelName = "";
		public int Mode = 0;
		public int ModeCount = 1;
		public bool IsImageShared = false;
		public bool IsTransparencyEnabled = false;

		[XmlIgnore]
		public Color TransparencyColor;

		[XmlArrayItem(IsNullable = false)]
		public SkinPiece[] Pieces;

		/// <summary>
		/// The transparency colour as it is kept in the skin file: its ARGB value in hex.
		/// </summary>
		[XmlElement("TransparencyColor")]
		public String TransparencyColorArgb
		{
			get
			{
				return TransparencyColor.ToArgb().ToString("X8");
			}
			set
			{
				TransparencyColor = Color.FromArgb(int.Parse(value, System.Globalization.NumberStyles.HexNumber));
			}
		}

		[XmlIgnore]
		public SkinPiece ActiveSkin
		{
			get
			{
				return Pieces[Mode];
			}
		}

		public static Skin Load(String path)
		{
			Skin skin;
			System.IO.StreamReader reader = new System.IO.StreamReader(path);
			try
			{
				skin = (Skin)new XmlSerializer(typeof(Skin)).Deserialize(reader);
			}
			finally
			{
				reader.Close();
			}
			for (int i = 1; skin.IsImageShared && i < skin.Pieces.Length; i++)
			{
				skin.Pieces[i].SkinImage = skin.Pieces[0].SkinImage;
			}
			return skin;
		}

		/// <summary>
		/// Saves the skin; with IsImageShared only the first piece keeps its image.
		/// </summary>
		public void Save(String path)
		{
			Bitmap[] images = new Bitmap[Pieces.Length];
			for (int i = 1; IsImageShared && i < Pieces.Length; i++)
			{
				if (Pieces[i] != null)
				{
					images[i] = Pieces[i].SkinImage;
					Pieces[i].SkinImage = null;
				}
			}
			System.IO.StreamWriter writer = new System.IO.StreamWriter(path);
			try
			{
				new XmlSerializer(typeof(Skin)).Serialize(writer, this);
			}
			finally
			{
				writer.Close();
				for (int i = 1; i < Pieces.Length; i++)
				{
					if (images[i] != null)
					{
						Pieces[i].SkinImage = images[i];
					}
				}
			}
		}
	}
}
