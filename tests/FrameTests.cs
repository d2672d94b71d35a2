/*
 * Checks the plain frame through the FormTest helpers. Each test starts a fresh Weys and drives it
 * with raised key and mouse events, menu clicks and answered dialogs. It then reads the form's
 * size, its region, private fields and the files it writes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Weys
{
	public class FrameTests : FormTest
	{
		[Fact]
		public void StartsPlainWithASeeThroughCaptureArea()
		{
			WeysForm form = Start();

			// The capture area starts at (20, 20) and is 176x220. The frame adds 40 across and 70
			// down, so the form is 216x290. The region leaves the area open: (100, 100) lies
			// inside it, and (100, 260) lies below its bottom edge at 240.
			Assert.Equal(new Rectangle(20, 20, 176, 220), CaptureArea(form));
			Assert.Equal(new Size(176 + 40, 220 + 70), form.Size);
			Assert.Equal("176", Get<TextBox>(form, "textBoxWidth").Text);
			Assert.True(Get<MenuItem>(form, "menuItemDefault").Checked);
			Assert.False(form.Region.IsVisible(100, 100));
			Assert.True(form.Region.IsVisible(100, 260));
		}

		[Fact]
		public void EnterInTheSizeBoxesSizesTheCaptureArea()
		{
			WeysForm form = Start();
			TextBox width = Get<TextBox>(form, "textBoxWidth");
			width.Text = "100";
			Get<TextBox>(form, "textBoxHeight").Text = "120";

			Key(width, Keys.Return);

			// A 100x120 area gives a 140x190 form, and (130, 100) lies right of the area's new
			// right edge at 120, on the frame.
			Assert.Equal(new Size(140, 190), form.Size);
			Assert.True(form.Region.IsVisible(130, 100));
			width.Text = "1x";
			// "1x" is not a number, so Return shows a Warning box and the size stays 100x120.
			Assert.Equal("Warning", CloseMessageBox(delegate { Key(width, Keys.Return); }));
			Assert.Equal(new Size(100, 120), CaptureArea(form).Size);
		}

		[Fact]
		public void AltArrowsAndTheGripSizeTheCaptureArea()
		{
			WeysForm form = Start();

			Key(form, Keys.Alt | Keys.Shift | Keys.Right);
			Key(form, Keys.Alt | Keys.Up);
			// Alt+Shift+Right widens the area by 10 and Alt+Up takes 1 from the height, so 176x220
			// becomes 186x219.
			Assert.Equal(new Size(186, 219), CaptureArea(form).Size);
			Assert.Equal("186", Get<TextBox>(form, "textBoxWidth").Text);

			PictureBox grip = Get<PictureBox>(form, "pictureBox1");
			Mouse(grip, "OnMouseDown", MouseButtons.Left, 2, 2);
			// Dragging the grip from (2, 2) to (7, 9) adds 5 and 7, giving a 191x226 area and a
			// 231x296 form.
			Mouse(grip, "OnMouseMove", MouseButtons.Left, 7, 9);
			Assert.Equal(new Size(191, 226), CaptureArea(form).Size);
			Assert.Equal(new Size(231, 296), form.Size);
		}

		[Fact]
		public void ArrowKeysAndDraggingMoveTheFrame()
		{
			WeysForm form = Start();
			Point start = form.Location;

			Key(form, Keys.Control | Keys.Right);
			Key(form, Keys.Shift | Keys.Down);
			Key(form, Keys.Left);
			// Only the sum is checked: 99 right and 10 down. That fits steps of 100 with Control,
			// 10 with Shift and 1 with no modifier.
			Assert.Equal(new Point(start.X + 99, start.Y + 10), form.Location);

			Mouse(form, "OnMouseDown", MouseButtons.Left, 5, 6);
			Mouse(form, "OnMouseMove", MouseButtons.Left, 0, 0);
			Point mouse = Control.MousePosition;
			// The form follows the pointer so that the grab point (5, 6) stays under it; the move
			// event's own coordinates do not enter the expected place.
			Assert.Equal(new Point(mouse.X - 5, mouse.Y - 6), form.Location);
		}

		[Fact]
		public void CaptureSavesWhatLiesUnderTheCaptureArea()
		{
			WeysForm form = Start();
			form.Location = new Point(50, 50);
			Form below = new Form();
			below.FormBorderStyle = FormBorderStyle.None;
			below.BackColor = Color.Red;
			below.StartPosition = FormStartPosition.Manual;
			// The red form covers exactly the capture area: the form's (50, 50) plus the area's
			// (20, 20) offset.
			below.Bounds = new Rectangle(70, 70, 176, 220);
			Show(below);
			form.BringToFront();

			// Each round captures once by the menu and once by a middle click. Up to three rounds
			// run, until a file with the first capture's name plus _2 exists.
			for (int i = 0; i < 3 && !System.IO.File.Exists(FirstCapture() + "_2.png"); i++)
			{
				Click(form, "menuItemCapture");
				Mouse(form, "OnMouseDown", MouseButtons.Middle, 0, 0);
			}

			Assert.True(System.IO.File.Exists(FirstCapture() + "_2.png"));
			Bitmap image = new Bitmap(FirstCapture() + ".png");
			Assert.Equal(new Size(176, 220), image.Size);
			Assert.Equal(Color.Red.ToArgb(), image.GetPixel(88, 110).ToArgb());
			image.Dispose();
		}

		[Fact]
		public void CaptureAndSaveTakesTheFormatFromTheFileName()
		{
			WeysForm form = Start();
			String path = System.IO.Path.Combine(Folder, "captures/shot.jpg");
			System.IO.Directory.CreateDirectory("captures");

			WithDialog(delegate { Raise(form, typeof(Control), "OnDoubleClick", EventArgs.Empty); }, SaveAs(path));

			Image image = Image.FromFile(path);
			Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
			Assert.Equal(new Size(176, 220), image.Size);
			image.Dispose();
			String caption = null;
			// A .tif name gives an Error box after the dialog, which the second answer closes, and
			// no file is written.
			WithDialog(delegate { Raise(form, typeof(Control), "OnDoubleClick", EventArgs.Empty); }, SaveAs(path + ".tif"), delegate(Form box)
			{
				caption = box.Text;
				box.Close();
			});
			Assert.Equal("Error", caption);
			Assert.False(System.IO.File.Exists(path + ".tif"));
		}

		/// <summary>
		/// Types the path into the Save As dialog and saves.
		/// </summary>
		private static DialogAnswer SaveAs(String path)
		{
			return delegate(Form dialog)
			{
				foreach (Control control in dialog.Controls)
				{
					if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
					{
						control.Text = path;
					}
				}
				((Button)dialog.AcceptButton).PerformClick();
			};
		}

		[Fact]
		public void AboutOpensTheVersionBox()
		{
			WeysForm form = Start();

			Assert.Equal("About Weys", CloseMessageBox(delegate { Click(form, "menuItemAbout"); }));
		}

		/// <summary>
		/// The first capture's path, less its extension.
		/// </summary>
		private static String FirstCapture()
		{
			if (!System.IO.Directory.Exists("captures"))
			{
				return "";
			}
			String[] files = System.IO.Directory.GetFiles("captures", "*.png");
			Array.Sort(files);
			// Drops ".png", so captures/a.png gives captures/a; with no capture the result is "".
			return files.Length == 0 ? "" : files[0].Substring(0, files[0].Length - 4);
		}
	}
}
