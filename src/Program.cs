using System;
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
		/// The frame as Weys starts it. Mono's ContainerControl takes Alt+arrow keys to move the focus,
		/// where .NET leaves them to the focused box; as input keys they reach its KeyDown, as on Windows.
		/// </summary>
		public static WeysForm CreateForm()
		{
			WeysForm form = new WeysForm();
			foreach (Control control in form.Controls)
			{
				control.PreviewKeyDown += new PreviewKeyDownEventHandler(Control_PreviewKeyDown);
			}
			return form;
		}

		private static void Control_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.Alt && e.KeyCode >= Keys.Left && e.KeyCode <= Keys.Down)
			{
				e.IsInputKey = true;
			}
		}
	}
}
