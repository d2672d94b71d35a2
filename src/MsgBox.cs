using System;
using System.Windows.Forms;

namespace Weys
{
	/// <summary>
	/// Message box shown over its owner.
	/// </summary>
	public class MsgBox
	{
		public static DialogResult Show(IWin32Window owner, String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(owner, text, caption, buttons, icon);
		}
	}
}
