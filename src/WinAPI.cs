/*
 * Declares P/Invoke entry points into gdi32 and user32 for getting a device context, copying
 * pixels, building and subtracting rectangular regions, freeing GDI objects and shaping a window.
 */
using System;
using System.Runtime.InteropServices;

namespace Weys
{
	/// <summary>
	/// The Windows calls of gdi32 and user32 that Weys uses.
	/// </summary>
	public class WinAPI
	{
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateDC(String lpszDriver, String lpszDevice, String lpszOutput, IntPtr lpInitData);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		/// <summary>
		/// The combine mode chooses the operation, such as a difference, and the result is left in
		/// the region passed as hrgnDest.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern int CombineRgn(IntPtr hrgnDest, IntPtr hrgnSrc1, IntPtr hrgnSrc2, int fnCombineMode);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		[DllImport("user32.dll")]
		public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);
	}
}
