/*
 * Checks that Weys keeps its state in settings.xml across a close and a new start, and how it
 * handles an edited or a broken file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Weys
{
	public class SettingsTests : FormTest
	{
		[Fact]
		public void ThePlainSizeAndPositionComeBackAfterARestart()
		{
			WeysForm form = Start();
			TextBox width = Get<TextBox>(form, "textBoxWidth");
			width.Text = "150";
			Key(width, Keys.Return);
			form.Location = new Point(33, 44);
			Click(form, "menuItemExit");

			form = Start();

			// The new start brings back the 150-wide area and the place set before Exit.
			Assert.Equal(new Rectangle(20, 20, 150, 220), CaptureArea(form));
			Assert.Equal(new Point(33, 44), form.Location);
			Assert.Contains("<DefaultCaptureSize>", System.IO.File.ReadAllText("settings.xml"));
		}

		[Fact]
		public void TheSkinAndItsModeComeBackAfterARestart()
		{
			SaveSkin("N70", 2);
			SaveSkin("N80", 1);
			WeysForm form = Start();
			SkinItem(form, "N70").PerformClick();
			Click(form, "menuItemSwitch");
			form.Location = new Point(30, 40);
			form.Close();

			form = Start();

			Assert.True(SkinItem(form, "N70").Checked);
			// Close also keeps the skin and its mode. Mode 1 from SaveSkin sits at (10, 20) and
			// measures 70 by 80 - 20 = 60.
			Assert.Equal(new Rectangle(10, 20, 70, 60), CaptureArea(form));
			Assert.Equal(new Point(30, 40), form.Location);
			Key(form, Keys.PageDown);
			Assert.True(SkinItem(form, "N80").Checked);
			Key(form, Keys.Home);
			// Home gives the plain frame at 110x150. The height box, hidden while the skin was
			// shown, sits with its left 48 from the right edge and its top 32 above the bottom.
			Assert.Equal(new Point(110 - 48, 150 - 32), Get<TextBox>(form, "textBoxHeight").Location);
		}

		[Fact]
		public void TheSettingsMenuAppliesTheFileAsEditedInNotepad()
		{
			Start().Close();
			WeysForm form = Start();
			String stubs = System.IO.Path.GetFullPath(System.IO.Path.Combine(Folder, "../../../../stubs"));
			// The stubs folder goes first on PATH, and EDITOR holds a sed command that swaps >png<
			// for >jpg< in place in the file it is given.
			Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
			Environment.SetEnvironmentVariable("EDITOR", "sed -i s/>png</>jpg</");

			Click(form, "menuItemSettings");
			Click(form, "menuItemCapture");

			Assert.Single(System.IO.Directory.GetFiles("captures", "*.jpg"));
			Environment.SetEnvironmentVariable("EDITOR", "sed -i s/>jpg</>tif</");
			Click(form, "menuItemSettings");
			Assert.Equal("Error", CloseMessageBox(delegate { Click(form, "menuItemCapture"); }));
		}

		[Fact]
		public void ASettingsFileThatIsNotXmlGivesAnErrorAndTheDefaults()
		{
			System.IO.File.WriteAllText("settings.xml", "Position = 10, 10");
			WeysForm form = null;

			Assert.Equal("Error", CloseMessageBox(delegate { form = Start(); }));
			// After the Error box the defaults hold: 176 + 40 by 220 + 70, and captures are PNG.
			Assert.Equal(new Size(216, 290), form.Size);
			Click(form, "menuItemCapture");
			Assert.Single(System.IO.Directory.GetFiles("captures", "*.png"));
		}
	}
}
