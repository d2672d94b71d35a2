/*
 * Checks skins: the XML file round trip, choosing skins and modes with the menu and keys, and the
 * static tools that convert, update and export the skins folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Weys
{
	public class SkinTests : FormTest
	{
		[Fact]
		public void ASkinSurvivesSaveAndLoad()
		{
			Skin skin = SaveSkin("N70", 2);
			// Pieces' items are not nullable, so the null third piece is not written and two
			// pieces load back.
			skin.Pieces = new SkinPiece[] { skin.Pieces[0], skin.Pieces[1], null };
			// Both pieces share one image, so the blue pixel must reach piece 1 through the image
			// that Load hands on from piece 0.
			skin.Pieces[0].SkinImage.SetPixel(50, 60, Color.Blue);
			skin.Save("skins/N70.xml");

			Skin loaded = Skin.Load("skins/N70.xml");

			Assert.Equal(2, loaded.Pieces.Length);
			Assert.Equal(Green, loaded.TransparencyColor);
			Assert.Equal("mode1", loaded.Pieces[1].Name);
			Assert.Equal(new Point(10, 20), loaded.Pieces[1].CaptureAreaOffset);
			Assert.Equal(new Size(70, 60), loaded.Pieces[1].CaptureAreaSize);
			Assert.Equal(new Size(120, 160), loaded.Pieces[1].SkinSize);
			Assert.Equal(Color.Blue.ToArgb(), loaded.Pieces[1].SkinImage.GetPixel(50, 60).ToArgb());
			Assert.Equal(loaded.Pieces[0].SkinImage, loaded.Pieces[1].SkinImage);
			String xml = System.IO.File.ReadAllText("skins/N70.xml");
			// With IsImageShared set, Save keeps only the first piece's image, so the file holds a
			// single SkinImage element.
			Assert.Equal(xml.IndexOf("<SkinImage>"), xml.LastIndexOf("<SkinImage>"));
		}

		[Fact]
		public void TheSkinsMenuPageKeysAndHomeShapeTheFrame()
		{
			SaveSkin("N70", 1);
			SaveSkin("SE_K750", 1);
			WeysForm form = Start();
			Menu.MenuItemCollection items = Get<MenuItem>(form, "menuItemSkins").MenuItems;
			// The menu shows the underscore in SE_K750 as a space.
			Assert.NotNull(SkinItem(form, "SE K750"));

			// items[2] and items[3] are the two skins; items[0] is the plain frame, as Home shows
			// below.
			items[2].PerformClick();

			Assert.Equal(new Size(120, 160), form.Size);
			Assert.Equal(new Rectangle(10, 10, 70, 80), CaptureArea(form));
			// The form takes the 120x160 image's size. (1, 1) lies in the green margin and is cut
			// away, (5, 5) lies on the grey body, and (40, 40) lies inside the capture area from
			// (10, 10) to (80, 90).
			Assert.False(form.Region.IsVisible(1, 1));
			Assert.True(form.Region.IsVisible(5, 5));
			Assert.False(form.Region.IsVisible(40, 40));
			Key(form, Keys.PageDown);
			Assert.True(items[3].Checked);
			// The page keys wrap: past the last skin, PageDown returns to the first, and PageUp
			// wraps back.
			Key(form, Keys.PageDown);
			Assert.True(items[2].Checked);
			Key(form, Keys.PageUp);
			Assert.True(items[3].Checked);
			Key(form, Keys.Home);
			Assert.True(items[0].Checked);
			// The plain frame keeps the skin's 70x80 capture size.
			Assert.Equal(new Size(70 + 40, 80 + 70), form.Size);
			Assert.Equal(new Point(110 - 48, 150 - 32), Get<TextBox>(form, "textBoxHeight").Location);
		}

		[Fact]
		public void SwitchStepsThroughTheModesOfASkin()
		{
			SaveSkin("N70", 2);
			SaveSkin("N80", 1);
			WeysForm form = Start();
			MenuItem menuItemSwitch = Get<MenuItem>(form, "menuItemSwitch");
			SkinItem(form, "N80").PerformClick();
			Raise(Get<ContextMenu>(form, "contextMenu"), typeof(ContextMenu), "OnPopup", EventArgs.Empty);
			// N80 has one mode, so Switch is off when the menu pops up; N70's two modes turn it
			// on.
			Assert.False(menuItemSwitch.Enabled);
			SkinItem(form, "N70").PerformClick();
			Raise(Get<ContextMenu>(form, "contextMenu"), typeof(ContextMenu), "OnPopup", EventArgs.Empty);
			Assert.True(menuItemSwitch.Enabled);

			Click(form, "menuItemSwitch");
			Assert.Equal(new Rectangle(10, 20, 70, 60), CaptureArea(form));
			Assert.Equal("60", Get<TextBox>(form, "textBoxHeight").Text);
			Click(form, "menuItemSwitch");
			// A second switch wraps from mode 1 back to mode 0.
			Assert.Equal(new Rectangle(10, 10, 70, 80), CaptureArea(form));
		}

		[Fact]
		public void ConvertSkinFormatTurnsAnInfAndItsImageIntoXml()
		{
			Bitmap image = SkinImage(50, 70);
			image.Save("skins/N70.png", System.Drawing.Imaging.ImageFormat.Png);
			// The .inf names the image and gives the area as left, top, width and height.
			System.IO.File.WriteAllText("skins/N70.inf", "\r\nImage = N70.png\r\nArea  = (3, 4, 20, 30)\r\n");

			WeysForm.ConvertSkinFormat();

			Skin skin = Skin.Load("skins/N70.xml");
			Assert.Equal("N70", skin.Name);
			Assert.Single(skin.Pieces);
			Assert.Equal(new Rectangle(3, 4, 20, 30), new Rectangle(skin.ActiveSkin.CaptureAreaOffset, skin.ActiveSkin.CaptureAreaSize));
			Assert.Equal(new Size(50, 70), skin.ActiveSkin.SkinSize);
			// The transparency colour is expected to be the green that SkinImage paints around the
			// body.
			Assert.Equal(Green.ToArgb(), skin.TransparencyColor.ToArgb());
			Assert.True(skin.IsTransparencyEnabled);
		}

		[Fact]
		public void UpdateSkinFormatSetsBrandAndModelFromTheName()
		{
			String[] names = { "N6600", "SE_K750", "MOTO_V3", "LG_KU990" };
			foreach (String name in names)
			{
				SaveSkin(name, 1);
			}

			WeysForm.UpdateSkinFormat();

			// Each name's prefix gives the brand and the rest gives the model, as the expected
			// strings show.
			String[] expected = { "Nokia 6600", "Sony Ericsson K750", "Motorola V3", "LG KU990" };
			for (int i = 0; i < names.Length; i++)
			{
				Skin skin = Skin.Load("skins/" + names[i] + ".xml");
				Assert.Equal(expected[i], skin.Brand + " " + skin.ModelName);
			}
		}

		[Fact]
		public void ExportAsWebPageListsEachSkinWithItsPreview()
		{
			SaveSkin("N70", 2);
			WeysForm.UpdateSkinFormat();

			WeysForm.ExportAsWebPage();

			String index = System.IO.File.ReadAllText("webpage/index.htm");
			// The index writes the name's space as &nbsp; and links both the download and the
			// preview page.
			Assert.Contains("Nokia&nbsp;70", index);
			Assert.Contains("N70.xml\">Download</A>", index);
			Assert.Contains("<A href=\"Nokia_70.htm\">Preview</A>", index);
			Assert.True(System.IO.File.Exists("webpage/skins/N70.xml"));
			String page = System.IO.File.ReadAllText("webpage/Nokia_70.htm");
			Assert.Contains("src=\"./res/N70_mode1.png\"", page);
			Bitmap preview = new Bitmap("webpage/res/N70_mode1.png");
			Assert.Equal(new Size(120, 160), preview.Size);
			// Each mode gets a 120x160 preview PNG. In it the green margin becomes fully
			// transparent, so (1, 1) has alpha 0, and the body stays opaque.
			Assert.Equal(0, preview.GetPixel(1, 1).A);
			Assert.Equal(255, preview.GetPixel(5, 5).A);
			preview.Dispose();
			Assert.True(System.IO.File.Exists("webpage/res/N70_mode0.png"));
		}
	}
}
