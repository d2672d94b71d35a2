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
		/// The frame as Weys starts it. The frame sizes itself in pixels, so it is not scaled to the
		/// default font at load: Mono's is wider than the one the form was laid out with.
		/// </summary>
		public static WeysForm CreateForm()
		{
			WeysForm form = new WeysForm();
			form.AutoScaleMode = AutoScaleMode.None;
			return form;
		}
	}
}
