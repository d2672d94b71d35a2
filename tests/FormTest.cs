using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Weys
{
	/// <summary>
	/// Runs Weys in its own folder, the test's output folder (Weys.exe and res/ are copied there),
	/// with no skins, settings or captures left from another test.
	/// </summary>
	public abstract class FormTest : IDisposable
	{
		/// <summary>
		/// Every relative path below, and those Weys opens, resolves here because the constructor
		/// makes this folder the current directory.
		/// </summary>
		protected static readonly String Folder = AppDomain.CurrentDomain.BaseDirectory;
		protected static readonly Color Green = Color.FromArgb(0, 255, 0);

		/// <summary>
		/// Application.StartupPath, where the form lists the skins, is the folder of argv[0]; the test
		/// host runs from the SDK's folder, so argv[0] is pointed at the Weys.exe beside the tests.
		/// </summary>
		[DllImport("__Internal")]
		private static extern int mono_runtime_set_main_args(int argc, String[] argv);

		/// <summary>
		/// Runs once, before any test, so argv[0] is set before the first form reads
		/// Application.StartupPath.
		/// </summary>
		static FormTest()
		{
			mono_runtime_set_main_args(1, new String[] { System.IO.Path.Combine(Folder, "Weys.exe") });
		}

		private System.Collections.Generic.List<Form> forms = new System.Collections.Generic.List<Form>();

		protected FormTest()
		{
			// Later steps use relative paths such as "skins" and "settings.xml", so the working
			// folder has to be set first.
			Environment.CurrentDirectory = Folder;
			foreach (String folder in new String[] { "skins", "captures", "webpage" })
			{
				if (System.IO.Directory.Exists(folder))
				{
					System.IO.Directory.Delete(folder, true);
				}
			}
			// File.Delete does nothing when the file is missing, so the first test needs no check.
			System.IO.File.Delete("settings.xml");
			// An empty skins folder means the Skins menu lists only the skins the test itself
			// saves.
			System.IO.Directory.CreateDirectory("skins");
		}

		/// <summary>
		/// Also disposes forms the test built itself and passed to Show, not only those from Start.
		/// </summary>
		public void Dispose()
		{
			foreach (Form form in forms)
			{
				form.Dispose();
			}
		}

		/// <summary>
		/// Starts Weys as Program does.
		/// </summary>
		protected WeysForm Start()
		{
			WeysForm form = Program.CreateForm();
			Show(form);
			return form;
		}

		protected void Show(Form form)
		{
			forms.Add(form);
			form.Show();
			// Lets the form handle its pending layout and paint messages before the test reads its
			// size or region.
			Application.DoEvents();
		}

		protected static T Get<T>(Object target, String field)
		{
			// Only private instance fields are found. A wrong name makes GetField return null, and
			// the test then fails with a NullReferenceException.
			return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		protected static void Raise(Object target, Type type, String method, EventArgs e)
		{
			// Invoke dispatches virtually, so an override in the form still runs as it would for
			// real input.
			type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new Object[] { e });
		}

		protected static void Key(Control control, Keys keys)
		{
			Raise(control, typeof(Control), "OnKeyDown", new KeyEventArgs(keys));
		}

		protected static void Mouse(Control control, String method, MouseButtons button, int x, int y)
		{
			// The x and y are in the control's client coordinates. The click count is 1 and the
			// wheel delta is 0.
			Raise(control, typeof(Control), method, new MouseEventArgs(button, 1, x, y, 0));
		}

		protected static void Click(WeysForm form, String menuItem)
		{
			Get<MenuItem>(form, menuItem).PerformClick();
			Application.DoEvents();
		}

		/// <summary>
		/// The Skins menu's item of that text.
		/// </summary>
		protected static MenuItem SkinItem(WeysForm form, String text)
		{
			foreach (MenuItem item in Get<MenuItem>(form, "menuItemSkins").MenuItems)
			{
				if (item.Text == text)
				{
					return item;
				}
			}
			// Null when no item has that text, so a misspelt skin name fails at the caller's
			// PerformClick.
			return null;
		}

		protected static Rectangle CaptureArea(WeysForm form)
		{
			return Get<Rectangle>(form, "captureArea");
		}

		protected delegate void DialogAnswer(Form dialog);

		/// <summary>
		/// Runs the action, which opens dialogs one after another, and hands each to the next answer.
		/// </summary>
		protected static void WithDialog(MethodInvoker action, params DialogAnswer[] answers)
		{
			int answered = 0;
			Form last = null;
			// A Windows Forms timer ticks on the UI thread, and the modal dialog's message loop
			// keeps it ticking while action is blocked.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					// Skipping last stops a dialog that is still closing from being answered
					// twice. Dialogs beyond the given answers are left open.
					if (form.Modal && form != last && answered < answers.Length)
					{
						last = form;
						answers[answered++](form);
						// Each tick gives only one answer and then stops, because answering can
						// close forms that OpenForms is listing.
						return;
					}
				}
			};
			timer.Start();
			action();
			// action returns only after its last dialog has closed, so the timer can go then.
			timer.Dispose();
		}

		/// <summary>
		/// Runs the action, closing the message box it shows; returns that box's caption, or null.
		/// </summary>
		protected static String CloseMessageBox(MethodInvoker action)
		{
			String caption = null;
			WithDialog(action, delegate(Form box)
			{
				caption = box.Text;
				box.Close();
			});
			// Stays null when action opened no modal box.
			return caption;
		}

		/// <summary>
		/// A skin image: a grey body on the transparency colour.
		/// </summary>
		protected static Bitmap SkinImage(int width, int height)
		{
			Bitmap image = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(image);
			g.Clear(Green);
			// A 4-pixel green border stays. On a 120x160 image the grey body covers (4,4) to
			// (116,156), so (1,1) is see-through and (5,5) is solid.
			g.FillRectangle(Brushes.DimGray, 4, 4, width - 8, height - 8);
			g.Dispose();
			return image;
		}

		/// <summary>
		/// Saves skins/name.xml: a 120x160 image shared by its modes, mode i's capture area at (10, 10 + 10 i).
		/// </summary>
		protected static Skin SaveSkin(String name, int modes)
		{
			Skin skin = new Skin();
			skin.Name = name;
			skin.ModeCount = modes;
			skin.IsImageShared = true;
			skin.IsTransparencyEnabled = true;
			skin.TransparencyColor = Green;
			skin.Pieces = new SkinPiece[modes];
			Bitmap image = SkinImage(120, 160);
			for (int i = 0; i < modes; i++)
			{
				skin.Pieces[i] = new SkinPiece();
				skin.Pieces[i].Name = "mode" + i;
				// Mode 0 is at (10,10) and 70x80. Mode 1 is at (10,20) and 70x60.
				skin.Pieces[i].CaptureAreaOffset = new Point(10, 10 + 10 * i);
				skin.Pieces[i].CaptureAreaSize = new Size(70, 80 - 20 * i);
				// All pieces hold the same Bitmap object, which is what IsImageShared describes.
				skin.Pieces[i].SkinImage = image;
			}
			skin.Save("skins/" + name + ".xml");
			return skin;
		}
	}
}
