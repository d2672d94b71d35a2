// Stand-in for the Windows calls of src/WinAPI.cs (gdi32, user32), which Mono has not: a build off
// Windows compiles this class instead. It does the same work with System.Drawing and Windows Forms:
// a region handle stands for a System.Drawing.Region, and the screen is copied with CopyFromScreen.
// Mono's Control.Region only clips painting, so SetWindowRgn also shapes the X window (X Shape extension).
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Weys
{
	public class WinAPI
	{
		private const int ERROR = 0;
		private const int COMPLEXREGION = 3;
		private const int RGN_DIFF = 4;

		/// <summary>
		/// What a region handle stands for. SetTransparency takes a skin's pixels out one by one, column
		/// by column, and Mono's Region.Exclude is slow on a region of many rectangles: a pixel that
		/// lengthens the run taken out last joins it, and the run leaves Region when another starts or
		/// the region is used.
		/// </summary>
		private class RegionHandle
		{
			public Region Region;
			public Rectangle Rectangle;
			public Rectangle Run;

			public Region Flush()
			{
				if (!Run.IsEmpty)
				{
					Region.Exclude(Run);
					Run = Rectangle.Empty;
				}
				return Region;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct XRectangle
		{
			public short X;
			public short Y;
			public ushort Width;
			public ushort Height;
		}

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr displayName);

		[DllImport("libX11.so.6")]
		private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

		[DllImport("libX11.so.6")]
		private static extern int XFree(IntPtr data);

		[DllImport("libX11.so.6")]
		private static extern int XFlush(IntPtr display);

		[DllImport("libXext.so.6")]
		private static extern void XShapeCombineRectangles(IntPtr display, IntPtr window, int destKind, int xOffset, int yOffset, XRectangle[] rectangles, int count, int op, int ordering);

		private static IntPtr display;

		/// <summary>
		/// The screen's Graphics; it stays alive, since the HDC handed out is its own.
		/// </summary>
		private static Graphics screen;

		/// <summary>
		/// Returns an HDC of the screen, as Mono's Graphics.GetHdc gives it.
		/// </summary>
		public static IntPtr CreateDC(String lpszDriver, String lpszDevice, String lpszOutput, IntPtr lpInitData)
		{
			if (screen == null)
			{
				screen = Graphics.FromHwnd(IntPtr.Zero);
			}
			IntPtr hdc = screen.GetHdc();
			screen.ReleaseHdc(hdc);
			return hdc;
		}

		/// <summary>
		/// Copies the screen rectangle at (nXSrc, nYSrc) into the graphics behind hdcDest;
		/// hdcSrc is the screen's HDC, and the copy is a plain one (SRCCOPY).
		/// </summary>
		public static bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
		{
			Graphics destination = Graphics.FromHdc(hdcDest);
			destination.CopyFromScreen(nXSrc, nYSrc, nXDest, nYDest, new Size(nWidth, nHeight));
			destination.Dispose();
			return true;
		}

		public static IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect)
		{
			RegionHandle region = new RegionHandle();
			region.Rectangle = Rectangle.FromLTRB(nLeftRect, nTopRect, nRightRect, nBottomRect);
			region.Region = new Region(region.Rectangle);
			return GCHandle.ToIntPtr(GCHandle.Alloc(region));
		}

		/// <summary>
		/// Leaves in hrgnDest the first region less the second; RGN_DIFF is the only mode Weys uses.
		/// Returns ERROR for another mode, else COMPLEXREGION: the stand-in does not work out the kind.
		/// </summary>
		public static int CombineRgn(IntPtr hrgnDest, IntPtr hrgnSrc1, IntPtr hrgnSrc2, int fnCombineMode)
		{
			if (fnCombineMode != RGN_DIFF)
			{
				return ERROR;
			}
			RegionHandle dest = Get(hrgnDest);
			Rectangle taken = Get(hrgnSrc2).Rectangle;
			if (hrgnDest == hrgnSrc1 && hrgnSrc2 != hrgnDest && !taken.IsEmpty)
			{
				if (!dest.Run.IsEmpty && dest.Run.X == taken.X && dest.Run.Width == taken.Width && dest.Run.Bottom == taken.Y)
				{
					dest.Run.Height += taken.Height;
				}
				else
				{
					dest.Flush();
					dest.Run = taken;
				}
			}
			else
			{
				Region result = Get(hrgnSrc1).Flush().Clone();
				result.Exclude(Get(hrgnSrc2).Flush());
				dest.Region.Dispose();
				dest.Region = result;
			}
			dest.Rectangle = Rectangle.Empty;
			return COMPLEXREGION;
		}

		public static bool DeleteObject(IntPtr hObject)
		{
			GCHandle handle = GCHandle.FromIntPtr(hObject);
			((RegionHandle)handle.Target).Region.Dispose();
			handle.Free();
			return true;
		}

		/// <summary>
		/// Gives the window a copy of the region as its shape. Under Mono hWnd is the form's client X window:
		/// its parent, the form's whole X window, is shaped (ShapeBounding, ShapeSet) to the region's rectangles.
		/// </summary>
		public static int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw)
		{
			Region region = Get(hRgn).Flush().Clone();
			Control.FromHandle(hWnd).Region = region;
			RectangleF[] scans = region.GetRegionScans(new System.Drawing.Drawing2D.Matrix());
			XRectangle[] rectangles = new XRectangle[scans.Length];
			for (int i = 0; i < scans.Length; i++)
			{
				rectangles[i].X = (short)scans[i].X;
				rectangles[i].Y = (short)scans[i].Y;
				rectangles[i].Width = (ushort)scans[i].Width;
				rectangles[i].Height = (ushort)scans[i].Height;
			}
			if (display == IntPtr.Zero)
			{
				display = XOpenDisplay(IntPtr.Zero);
			}
			IntPtr root, parent, children;
			int count;
			XQueryTree(display, hWnd, out root, out parent, out children, out count);
			XFree(children);
			XShapeCombineRectangles(display, parent, 0, 0, 0, rectangles, rectangles.Length, 0, 0);
			XFlush(display);
			return 1;
		}

		private static RegionHandle Get(IntPtr handle)
		{
			return (RegionHandle)GCHandle.FromIntPtr(handle).Target;
		}
	}
}
