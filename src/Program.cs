using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Weys
{
	public class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(CreateForm());
		}

		/// <summary>
		/// The frame as Weys starts it, with two differences of Mono's Windows Forms met. Mono's
		/// ContainerControl takes Alt+arrow keys to move the focus, where .NET leaves them to the focused
		/// box: as input keys they reach its KeyDown, as on Windows. And see KeepHiddenControlsAnchored.
		/// </summary>
		public static WeysForm CreateForm()
		{
			WeysForm form = new WeysForm();
			foreach (Control control in form.Controls)
			{
				control.PreviewKeyDown += new PreviewKeyDownEventHandler(Control_PreviewKeyDown);
			}
			KeepHiddenControlsAnchored(form);
			return form;
		}

		private static void Control_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.Alt && e.KeyCode >= Keys.Left && e.KeyCode <= Keys.Down)
			{
				e.IsInputKey = true;
			}
		}

		/// <summary>
		/// Mono lays out no hidden control, and showing the frame again takes a hidden control's stale place
		/// as its distance to the frame's edges: after a skin, the boxes and the grip stood outside the plain
		/// frame. As .NET does, the hidden ones are kept where their anchors put them, at their distances to
		/// the corner of the grip, which lies in the frame's bottom right corner.
		/// </summary>
		private static void KeepHiddenControlsAnchored(Form form)
		{
			Control grip = form.Controls["pictureBox1"];
			Dictionary<Control, Size> margins = new Dictionary<Control, Size>();
			foreach (Control control in form.Controls)
			{
				margins[control] = new Size(grip.Right - control.Left, grip.Bottom - control.Top);
			}
			EventHandler place = delegate
			{
				foreach (Control control in form.Controls)
				{
					if (!control.Visible && (control.Anchor & AnchorStyles.Bottom) != 0)
					{
						int left = control.Left;
						if ((control.Anchor & AnchorStyles.Right) != 0)
						{
							left = form.ClientSize.Width - margins[control].Width;
						}
						control.Location = new Point(left, form.ClientSize.Height - margins[control].Height);
					}
				}
			};
			place(form, EventArgs.Empty);
			form.Resize += place;
		}
	}
}
