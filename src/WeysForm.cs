/*
 * Shows a borderless, always-on-top window that frames an area of the screen, and saves the screen
 * pixels under that area as an image. The constructor fills the Skins submenu from XML files in
 * the skins folder. LoadSettings then restores the window position, the capture size and the skin
 * from settings.xml, or falls back to defaults. ApplySkin switches between the plain sizable frame
 * (skin null) and a skinned frame, keeping captureArea in form coordinates, and the
 * SetTransparency overloads reshape the window region to match. Keyboard, mouse and menu handlers
 * all go through ApplySkin, ApplySize and CapturePartial, and WeysForm_Closing writes the current
 * state back to settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Weys
{
	public class WeysForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Capture rectangle in the form's client coordinates. CapturePartial adds the form's Left
        /// and Top to it to find the screen source. Settings or skins replace its size, and in
        /// plain mode its location is reset to BANNER's.
        /// </summary>
        private Rectangle captureArea = new Rectangle(20, 30, 176, 220);
		/// <summary>
		/// In plain mode X and Y give the capture-area offset, and Width and Height are the margins
		/// added around it. For example, a 176x220 capture area gives a 216x290 window.
		/// </summary>
		private Rectangle BANNER = new Rectangle(20,20,40,70);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Null means plain mode; painting, region building, the Switch item and the keyboard
        /// resizing all branch on it.
        /// </summary>
        private Skin skin = null;
        /// <summary>
        /// Every branch of LoadSettings assigns this, so handlers that read it depend on the
        /// constructor having run LoadSettings.
        /// </summary>
        private Settings settings = null;
        private ContextMenu contextMenu;
        private MenuItem menuItem7;
        private MenuItem menuItemSkins;
        private MenuItem menuItemDefault;
        private MenuItem menuItemCapture;
        private MenuItem menuItemCaptureSave;
        private MenuItem menuItemSettings;
        private MenuItem menuItemHelp;
        private MenuItem menuItemAbout;
        private MenuItem menuItemSwitch;
        private MenuItem menuItemExit;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private MenuItem menuItem3;
        private TextBox textBoxWidth;
        private TextBox textBoxHeight;
        private Button buttonUpdate;
		private PictureBox pictureBox1;
		private ToolTip toolTip;

        public WeysForm()
		{
			InitializeComponent();

			// Creating the folder first keeps GetFiles from throwing when the skins folder does
			// not exist yet.
			String root=Application.StartupPath+"\\skins";
            if (!System.IO.Directory.Exists(root))
            {
                System.IO.Directory.CreateDirectory(root);
            }
            String []skinfiles =System.IO.Directory.GetFiles(root,"*.xml");


			foreach (string skinfile in skinfiles )
			{
				// The menu text shows underscores as spaces, while Tag keeps the full path that
				// SkinMenuItem_Click loads. Skins are appended after the Plain item and its
				// separator, so they start at index 2, which the PageUp/PageDown code relies on.
				MenuItem item=new MenuItem(System.IO.Path.GetFileNameWithoutExtension(skinfile).Replace("_"," "));
					item.Tag=skinfile;
					item.Click +=new EventHandler(SkinMenuItem_Click);
				menuItemSkins.MenuItems.Add(item);
				
			}
             
            // Runs after the submenu is filled, because restoring a skin marks its menu item as
            // checked.
            LoadSettings();

		}

        #region Old functions

        /// <summary>
        /// Any exception, including a missing skin file, falls back to fresh defaults centred on
        /// screen. The current directory is recorded at the end of every path, so WeysForm_Closing
        /// saves back to the same folder.
        /// </summary>
        private void LoadSettings()
        {
            if (System.IO.File.Exists("settings.xml"))
            {
                try
                {
                    settings = Settings.Load("settings.xml");
                    this.Location = settings.Position;
                    // An empty skin name marks plain mode, as written by WeysForm_Closing.
                    if (settings.SkinFileName == "")
                    {
                        captureArea.Size = settings.DefaultCaptureSize;
                        ApplySkin(null);
                    }
                    else
                    {
                        Skin s = Skin.Load(".\\skins\\" + settings.SkinFileName);
                        s.Mode = settings.SkinMode;
                        ApplySkin(s);
                        // Items are matched by file name only, so restoring a skin also unchecks
                        // the Plain item.
                        foreach (MenuItem item in menuItemSkins.MenuItems)
                        {
                            if (settings.SkinFileName.Equals(System.IO.Path.GetFileName((String)item.Tag)))
                            {
                                item.Checked = true;
                            }
                            else
                            {
                                item.Checked = false;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    MsgBox.Show(this, "Error loading setting file settings.xml. Default settings are apllied", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    settings = new Settings();
                    settings.DefaultCaptureSize = captureArea.Size;
                    CenterWindow();
                    ApplySkin(null);
                }
            }
            else
            {
                // The defaults take the current capture size, which is 176x220 at start-up from
                // the field initialiser.
                settings = new Settings();
                settings.DefaultCaptureSize = captureArea.Size;
                CenterWindow();
                ApplySkin(null);
            }
            settings.SettingFilePath = System.IO.Directory.GetCurrentDirectory();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WeysForm));
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItemCapture = new System.Windows.Forms.MenuItem();
            this.menuItemCaptureSave = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemSwitch = new System.Windows.Forms.MenuItem();
            this.menuItemSkins = new System.Windows.Forms.MenuItem();
            this.menuItemDefault = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItemSettings = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.textBoxWidth = new System.Windows.Forms.TextBox();
            this.textBoxHeight = new System.Windows.Forms.TextBox();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemCapture,
            this.menuItemCaptureSave,
            this.menuItem1,
            this.menuItemSwitch,
            this.menuItemSkins,
            this.menuItemSettings,
            this.menuItem2,
            this.menuItemExit,
            this.menuItem3,
            this.menuItemHelp,
            this.menuItemAbout});
            this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
            // 
            // menuItemCapture
            // 
            this.menuItemCapture.Index = 0;
            this.menuItemCapture.Text = "&Capture";
            this.menuItemCapture.Click += new System.EventHandler(this.menuItemCapture_Click);
            // 
            // menuItemCaptureSave
            // 
            this.menuItemCaptureSave.Index = 1;
            this.menuItemCaptureSave.Text = "Ca&pture && Save";
            this.menuItemCaptureSave.Click += new System.EventHandler(this.menuItemCaptureSave_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "-";
            // 
            // menuItemSwitch
            // 
            this.menuItemSwitch.Index = 3;
            this.menuItemSwitch.Text = "S&witch";
            this.menuItemSwitch.Click += new System.EventHandler(this.menuItemSwitch_Click);
            // 
            // menuItemSkins
            // 
            this.menuItemSkins.Index = 4;
            this.menuItemSkins.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemDefault,
            this.menuItem7});
            this.menuItemSkins.Text = "S&kins";
            // 
            // menuItemDefault
            // 
            this.menuItemDefault.Checked = true;
            this.menuItemDefault.Index = 0;
            this.menuItemDefault.Text = "Plain (Sizable)";
            this.menuItemDefault.Click += new System.EventHandler(this.menuItemDefault_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 1;
            this.menuItem7.Text = "-";
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Index = 5;
            this.menuItemSettings.Text = "&Settings";
            this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 6;
            this.menuItem2.Text = "-";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 7;
            this.menuItemExit.Text = "E&xit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 8;
            this.menuItem3.Text = "-";
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 9;
            this.menuItemHelp.Text = "&Help";
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Index = 10;
            this.menuItemAbout.Text = "&About";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // textBoxWidth
            // 
            this.textBoxWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxWidth.Location = new System.Drawing.Point(8, 280);
            this.textBoxWidth.Name = "textBoxWidth";
            this.textBoxWidth.Size = new System.Drawing.Size(40, 20);
            this.textBoxWidth.TabIndex = 0;
            this.textBoxWidth.Text = "176";
            this.textBoxWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip.SetToolTip(this.textBoxWidth, "Width of capture area.\r\nPress enter to apply changes");
            this.textBoxWidth.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxWidth_KeyDown);
            // 
            // textBoxHeight
            // 
            this.textBoxHeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxHeight.Location = new System.Drawing.Point(168, 280);
            this.textBoxHeight.Name = "textBoxHeight";
            this.textBoxHeight.Size = new System.Drawing.Size(40, 20);
            this.textBoxHeight.TabIndex = 1;
            this.textBoxHeight.Text = "220";
            this.textBoxHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip.SetToolTip(this.textBoxHeight, "Height of capture area.\r\nPress enter to apply changes");
            this.textBoxHeight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxHeight_KeyDown);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.buttonUpdate.Location = new System.Drawing.Point(80, 248);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(56, 23);
            this.buttonUpdate.TabIndex = 4;
            this.buttonUpdate.Text = "Update";
            this.buttonUpdate.Visible = false;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(203, 299);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(13, 13);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseEnter += new System.EventHandler(this.pictureBox1_MouseEnter);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            // 
            // toolTip
            // 
            this.toolTip.AutomaticDelay = 100;
            this.toolTip.AutoPopDelay = 4000;
            this.toolTip.InitialDelay = 100;
            this.toolTip.ReshowDelay = 20;
            // 
            // WeysForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(216, 312);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.textBoxWidth);
            this.Controls.Add(this.textBoxHeight);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimumSize = new System.Drawing.Size(104, 150);
            this.Name = "WeysForm";
            this.ShowInTaskbar = false;
            this.Text = "Weys";
            this.TopMost = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.WeysForm_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.WeysForm_MouseDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.WeysForm_Closing);
            this.SizeChanged += new System.EventHandler(this.WeysForm_SizeChanged);
            this.Load += new System.EventHandler(this.WeysForm_Load);
            this.DoubleClick += new System.EventHandler(this.WeysForm_DoubleClick);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.WeysForm_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.WeysForm_MouseMove);
            this.ResumeLayout(false);
        }
        #endregion
        #region Screen capture

        /// <summary>
        /// Copies the whole primary screen into a new bitmap. It blits from a display device
        /// context while the form is hidden.
        /// </summary>
        private unsafe System.Drawing.Image CaptureFullScreen()
        {
            this.Visible = false;
            System.Drawing.Image img;
            IntPtr screenHdc = WinAPI.CreateDC("DISPLAY", null, null, IntPtr.Zero);
            System.Drawing.Graphics screenGraphics = System.Drawing.Graphics.FromHdc(screenHdc);


            img = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, screenGraphics);
            System.Drawing.Graphics drawGraphics = System.Drawing.Graphics.FromImage(img);
            this.Visible = false;
            // The handle from GetHdc replaces the one from CreateDC and is the one the blit reads.
            // Both handles are released before the drawing Graphics is disposed.
            screenHdc = screenGraphics.GetHdc();
            IntPtr drawHdc = drawGraphics.GetHdc();


            WinAPI.BitBlt(drawHdc, 0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, screenHdc, 0, 0, (int)CopyPixelOperation.SourceCopy);
            screenGraphics.ReleaseHdc(screenHdc);
            drawGraphics.ReleaseHdc(drawHdc);
            this.Visible = true;
            drawGraphics.Dispose();
            return img;
        }

        /// <summary>
        /// Follows the same steps as CaptureFullScreen, but the bitmap has captureArea's size and
        /// the source is the form's screen position plus captureArea's offset. For example, a form
        /// at (100,50) with the area at (20,20) reads from (120,70).
        /// </summary>
        private unsafe System.Drawing.Image CapturePartial()
        {
            // Hiding the form keeps it out of the copied pixels; Visible is set back to true after
            // the blit.
            this.Visible = false;
            System.Drawing.Image img;
            IntPtr screenHdc = WinAPI.CreateDC("DISPLAY", null, null, IntPtr.Zero);
            System.Drawing.Graphics screenGraphics = System.Drawing.Graphics.FromHdc(screenHdc);


            img = new Bitmap(captureArea.Width, captureArea.Height, screenGraphics);
            System.Drawing.Graphics drawGraphics = System.Drawing.Graphics.FromImage(img);
            this.Visible = false;
            screenHdc = screenGraphics.GetHdc();
            IntPtr drawHdc = drawGraphics.GetHdc();


            WinAPI.BitBlt(drawHdc, 0, 0, captureArea.Width, captureArea.Height, screenHdc, this.Left + captureArea.X, this.Top + captureArea.Y, (int)CopyPixelOperation.SourceCopy);
            screenGraphics.ReleaseHdc(screenHdc);
            drawGraphics.ReleaseHdc(drawHdc);
            this.Visible = true;
            drawGraphics.Dispose();
            return img;
        }

        #endregion

        #region Event handlers
        private void WeysForm_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button==MouseButtons.Right)
			{
				// The point is in form coordinates, matching the Control overload of Show.
				contextMenu.Show(this,new Point(e.X,e.Y));
			}
		}

		private void WeysForm_DoubleClick(object sender, EventArgs e)
		{
			// Passes null sender and arguments, which the Capture & Save handler does not read.
			menuItemCaptureSave_Click(null,null);
		}

		/// <summary>
		/// Turns each .inf file in the skins folder into an XML skin with one image and one capture
		/// rectangle. The first non-blank line, after an 8-character prefix, names the image. The
		/// next non-blank line holds x, y, width and height, separated by commas, inside
		/// parentheses.
		/// </summary>
		public static void ConvertSkinFormat()
		{

			String []skinFiles =System.IO.Directory.GetFiles(".\\skins","*.inf");
			foreach(String skinFile in skinFiles)
			{
				Skin skin=new Skin();
				// Drops the 8-character .\skins\ prefix and the 4-character .inf extension. For
				// example, .\skins\ab.inf, of length 14, gives Substring(8,2) = ab.
				skin.Name=skinFile.Substring(8,skinFile.Length-12);
				skin.Mode=0;
				skin.ModeCount=1;
				skin.IsImageShared=false;
				skin.Pieces=new SkinPiece[2];
				skin.Pieces[0]= new SkinPiece();
				skin.ActiveSkin.Name="";
				System.IO.StreamReader reader=new System.IO.StreamReader(skinFile);
				String row=reader.ReadLine();
				if (row.Trim()=="")
				{
					row=reader.ReadLine();
				}
				row=row.Substring(8);
				skin.ActiveSkin.SkinImage=new Bitmap("./skins/"+row);


				
				row=reader.ReadLine();
				if (row.Trim()=="")
				{
					row=reader.ReadLine();
				}
				// The text after the opening parenthesis is trimmed and its last character, the
				// closing parenthesis, is dropped. That leaves four comma-separated numbers, which
				// the next lines split at each comma.
				row=row.Substring(row.IndexOf("(")+1);
				row=row.Trim();
				row=row.Substring(0,row.Length-1);
				String point_x=row.Substring(0,row.IndexOf(","));
				row=row.Substring(row.IndexOf(",")+1);
				String point_y=row.Substring(0,row.IndexOf(","));
				row=row.Substring(row.IndexOf(",")+1);
				String size_w=row.Substring(0,row.IndexOf(","));
				String size_h=row.Substring(row.IndexOf(",")+1);

				skin.ActiveSkin.CaptureAreaOffset=new Point(int.Parse(point_x.Trim()),int.Parse(point_y.Trim()));
				skin.ActiveSkin.CaptureAreaSize=new Size(int.Parse(size_w.Trim()),int.Parse(size_h.Trim()));
				skin.Brand="Undefined";

				skin.IsTransparencyEnabled=true;
				skin.IsImageShared=false;
				skin.ModelName=skin.Name;
				skin.TransparencyColor=Color.FromArgb(200,255,200);
				// Overrides the colour set just above with the image's top-left pixel.
				skin.TransparencyColor=skin.ActiveSkin.SkinImage.GetPixel(0,0);
				skin.IsTransparencyEnabled=true;
				skin.Save(skinFile.Substring(0,skinFile.Length-4)+".xml");
			}
		}

		/// <summary>
		/// Serves as the Click handler of the skin items and is also called directly by
		/// PageUp/PageDown. Only sender is read, and its Tag must be a skin file path.
		/// </summary>
		private void SkinMenuItem_Click(object sender,EventArgs e)
		{
			foreach(MenuItem item in menuItemSkins.MenuItems)
			{
				item.Checked=false;
			}
			((MenuItem) sender).Checked=true;
				
			ApplySkin(Skin.Load((String)((MenuItem) sender).Tag));
		}

		/// <summary>
		/// Switches the frame. When a skin is entered, the form is hidden and then shifted so the
		/// new capture rectangle is centred on the old one. For example, an old area at (20,20)
		/// sized 176x220 and a new one at (30,60) sized 128x160 move Left by 20-30+24=14 and Top by
		/// 20-60+30=-10. Calls with null in plain mode only refit the window after a resize.
		/// </summary>
		private void ApplySkin(Skin s)
		{
			// Only a real switch from a skin to plain mode moves the form, by captureArea's offset
			// minus BANNER's, so the capture area keeps its place on screen.
			if (skin!=s && s==null)
			{
				this.Left+=captureArea.X-BANNER.X;
				this.Top+=captureArea.Y-BANNER.Y;
			}

			skin=s;
			if (s==null)
			{
				textBoxWidth.Visible=true;
				textBoxHeight.Visible=true;
				pictureBox1.Visible=true;

				captureArea.X= BANNER.X;
				captureArea.Y = BANNER.Y;
			
				// In plain mode captureArea's size drives the window size, never the other way
				// round.
				Width=captureArea.Width+BANNER.Width;
				Height=captureArea.Height+BANNER.Height;
				SetTransparency();
				Refresh();
			}
			else
			{
				textBoxWidth.Visible=false;
				textBoxHeight.Visible=false;
				pictureBox1.Visible=false;

				this.Hide();
				// The skin's offset and size become the new captureArea, so captures follow the
				// skin's rectangle.
				Rectangle rect=new Rectangle(skin.ActiveSkin.CaptureAreaOffset,skin.ActiveSkin.CaptureAreaSize);
				this.Left +=captureArea.X-rect.X + (captureArea.Width-rect.Width)/2;
				this.Top +=captureArea.Y-rect.Y + (captureArea.Height-rect.Height)/2;

				captureArea=rect;
				this.Size=skin.ActiveSkin.SkinSize;
				SetTransparency(skin.ActiveSkin.SkinImage,skin.TransparencyColor,skin.ActiveSkin.CaptureAreaOffset,skin.ActiveSkin.CaptureAreaSize);
				this.Show();

			}
		}

		private void menuItemDefault_Click(object sender, System.EventArgs e)
		{
			foreach(MenuItem item in menuItemSkins.MenuItems)
			{
				item.Checked=false;
			}
			((MenuItem) sender).Checked=true;
			ApplySkin(null);
		}

		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			// The Switch item is enabled only when the current skin has more than one mode.
			if (skin==null || skin.ModeCount<=1)
			{
				menuItemSwitch.Enabled=false;
			}
			else
			{
				menuItemSwitch.Enabled=true;
			}
		}

		/// <summary>
		/// Starts the window region as the whole window rectangle and combines the capture
		/// rectangle into it with mode 4. When transparency is on, a 1x1 region for each pixel that
		/// exactly equals trans is also combined with mode 4. Pixels are read one at a time with
		/// GetPixel, so the cost grows with the image's area.
		/// </summary>
		private void SetTransparency(System.Drawing.Bitmap image,System.Drawing.Color trans,System.Drawing.Point location,System.Drawing.Size size)
		{
			IntPtr capRegion= WinAPI.CreateRectRgn(location.X,location.Y,location.X+size.Width,location.Y+size.Height);
			IntPtr  All = WinAPI.CreateRectRgn(0,0,Width,Height);
			
			if (skin!=null && skin.IsTransparencyEnabled)
			{
				for (int x=0;x<image.Width;x++)
				{
					for (int y=0;y<image.Height;y++)
					{
						if (image.GetPixel(x,y)==trans)
						{
							IntPtr pixelRegion= WinAPI.CreateRectRgn(x,y,x+1,y+1);
							WinAPI.CombineRgn(All,All,pixelRegion,4);
							WinAPI.DeleteObject(pixelRegion);  
						}
					}
				}
			}
			WinAPI.CombineRgn(All,All,capRegion,4);
			WinAPI.SetWindowRgn(Handle,All,true);
			WinAPI.DeleteObject(capRegion);
			WinAPI.DeleteObject(All);
				
		}

		/// <summary>
		/// Plain-mode region: the window rectangle combined with captureArea with mode 4, with no
		/// per-pixel work.
		/// </summary>
		private void SetTransparency()
		{
			IntPtr capRegion= WinAPI.CreateRectRgn(captureArea.Left,captureArea.Top,captureArea.Right,captureArea.Bottom);
			IntPtr  All = WinAPI.CreateRectRgn(0,0,Width,Height);
			WinAPI.CombineRgn(All,All,capRegion,4);
			WinAPI.SetWindowRgn(Handle,All,true);
			WinAPI.DeleteObject(capRegion);
			WinAPI.DeleteObject(All);

		}

		/// <summary>
		/// If either box fails to parse (non-numeric, empty or out of int range), the code shows a
		/// warning and leaves captureArea and the window unchanged.
		/// </summary>
		private void ApplySize()
		{
			try
			{
				int w=int.Parse(textBoxWidth.Text);
				int h=int.Parse(textBoxHeight.Text);
				// captureArea is set before Width and Height, so the SizeChanged raised by the
				// resize writes these same values back into the boxes.
				captureArea.Width =w;
				captureArea.Height=h;
			
				Width=w+BANNER.Width;
				Height=h+BANNER.Height;
				SetTransparency();

			}
			catch
			{
				MsgBox.Show(this,"Width and Height have to be integers","Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void WeysForm_SizeChanged(object sender, System.EventArgs e)
		{
			// Mirrors captureArea's size into the boxes whenever the window size changes,
			// including resizes from ApplySkin, the keyboard and the grip.
			textBoxWidth.Text=captureArea.Width.ToString();
			textBoxHeight.Text=captureArea.Height.ToString();
		}

		/// <summary>
		/// The negated press point in client coordinates. Adding it to the cursor's screen position
		/// gives the form location that keeps that point under the cursor.
		/// </summary>
		private Point mouseOffset;

		private void WeysForm_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button==MouseButtons.Left)
			{
				mouseOffset=new Point(-e.X,-e.Y);
			}
			else if(e.Button==MouseButtons.Middle)
			{
				// A middle click captures and saves at once, without a dialog.
				menuItemCapture_Click(null,null);
			}
		}

		private void WeysForm_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button==MouseButtons.Left)
			{
				// For example, a press at (30,40) with the cursor now at (500,300) puts the form
				// at (470,260).
				Point mousePos=System.Windows.Forms.Control.MousePosition;
				mousePos.Offset(mouseOffset.X,mouseOffset.Y);
				Location=mousePos;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (skin!=null)
			{
				// Only the skinned mode draws an image; plain mode paints only the default
				// background.
				e.Graphics.DrawImage(skin.ActiveSkin.SkinImage,0,0);
			}
			base.OnPaint (e);
		}

		private void menuItemSwitch_Click(object sender, EventArgs e)
		{
            if (skin != null)
            {
                // Cycles the mode index, so mode 2 of 3 wraps to 0. The same skin object is then
                // reapplied and the size boxes are refreshed.
                skin.Mode = (skin.Mode + 1) % (skin.ModeCount);
            }
            ApplySkin(skin);
            WeysForm_SizeChanged(null, null);
		}

		/// <summary>
		/// Saves without asking, naming the file with the current time as 14 digits (year, month,
		/// day, hour, minute, second). DefaultSavePath is joined to the name without a separator,
		/// so it has to end with one.
		/// </summary>
		private void menuItemCapture_Click(object sender, System.EventArgs e)
		{

			Image captureImage=CapturePartial();
			String baseName = System.String.Format("{0,0:D4}{1,0:D02}{2,0:D02}{3,0:D02}{4,0:D02}{5,0:D02}",
				DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,DateTime.Now.Hour,DateTime.Now.Minute,DateTime.Now.Second);
			
			
			// If the name is taken, suffixes from _2 upward are tried until one is free. For
			// example, a third capture in the same second gets _3.
			if (System.IO.File.Exists(settings.DefaultSavePath+baseName+"."+settings.DefaultSaveFormat))
			{
				int i=2;
				while (System.IO.File.Exists(settings.DefaultSavePath+baseName +"_"+i+"."+settings.DefaultSaveFormat))
				{
					i++;
				}
				baseName += "_"+i;
			}
			if (!System.IO.Directory.Exists(settings.DefaultSavePath))
				System.IO.Directory.CreateDirectory(settings.DefaultSavePath);
			try
			{
				// An unknown format makes GetImageFormatFromExt throw inside this try, so it is
				// reported like a write error.
				captureImage.Save(settings.DefaultSavePath+ baseName+"."+settings.DefaultSaveFormat,GetImageFormatFromExt(settings.DefaultSaveFormat));
			}
			catch (Exception ex)
			{
				MsgBox.Show(this,ex.Message,"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void WeysForm_Load(object sender, System.EventArgs e)
		{
			// LoadSettings in the constructor has already set settings, so it is not null here.
			Location=settings.Position;
		}

		private void CenterWindow()
		{
			// Centres using the form's size at the time of the call; for example, a 1280-wide
			// screen and a 216-wide form give Left 532.
			Left=(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width-Width)/2;
			Top=(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height-Height)/2;
		}

		private void menuItemCaptureSave_Click(object sender, System.EventArgs e)
		{
			// The capture is taken before the dialog opens, so the dialog is not in the image.
			Image captureImage=CapturePartial();

			System.Windows.Forms.FileDialog dlg = new SaveFileDialog();
			dlg.Filter = "*.PNG (Portable Network Graphics)|*.png|*.JPG, *.JPEG (JPEG files)|*.jpg;*.jpeg|*.BMP (Bitmap)|*.bmp|*.GIF (Graphics Interchange Format)|*.gif";
			System.Windows.Forms.DialogResult res=dlg.ShowDialog(this);
			if (res== DialogResult.OK)
			{
				String filename = dlg.FileName;
				// The extension is everything from the last dot onward; for example,
				// shot.final.png yields .png.
				String ext=filename.Substring(filename.LastIndexOf("."),filename.Length-filename.LastIndexOf("."));
				try
				{
					captureImage.Save(dlg.FileName,GetImageFormatFromExt(ext));
				}
				catch (Exception ex)
				{
					MsgBox.Show(this,ex.Message,"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Maps an extension, with or without a leading dot and in any letter case, to an
		/// ImageFormat. Any other value throws, and both callers catch the exception and show it.
		/// </summary>
		private System.Drawing.Imaging.ImageFormat GetImageFormatFromExt(String ext)
		{
			if (ext[0]=='.')
			{
				ext=ext.Substring(1);
			}
			if (ext.ToLower().Equals("png"))
			{
				return System.Drawing.Imaging.ImageFormat.Png;
			}
			else if(ext.ToLower().Equals("jpeg")||ext.ToLower().Equals("jpg"))
			{
				return System.Drawing.Imaging.ImageFormat.Jpeg;
			}
			else if(ext.ToLower().Equals("bmp"))
			{
				return System.Drawing.Imaging.ImageFormat.Bmp;
			}
			else if(ext.ToLower().Equals("gif"))
			{
				return System.Drawing.Imaging.ImageFormat.Gif;
			}
			else
			{
				throw new Exception("Extention not recoganized: "+ ext);
			}
		}

		private void buttonUpdate_Click(object sender, System.EventArgs e)
		{
			UpdateSkinFormat();
		}

		/// <summary>
		/// Rewrites each skin's Brand and ModelName from its Name and saves the file in place. A
		/// name starting with N or n gets a fixed brand, and the rest of the name becomes the
		/// model. Otherwise the brand is the text before the first underscore, with two short codes
		/// expanded, and the model is the text after it; for example, AB_X1 gives brand AB and
		/// model X1.
		/// </summary>
		public static void UpdateSkinFormat()
		{
			
			String []skinFiles =System.IO.Directory.GetFiles(".\\skins","*.xml");
			foreach(String skinFile in skinFiles)
			{
				Skin skin=Skin.Load(skinFile);
				if (skin.Name.ToUpper()[0]=='N')
				{
					skin.Brand="Nokia";
					skin.ModelName=skin.Name.Substring(1);
				}
				else
				{
					int i=skin.Name.IndexOf("_");
					skin.Brand = skin.Name.Substring(0,i);
					skin.ModelName = skin.Name.Substring(i+1);
					if (skin.Brand=="SE")
					{
						skin.Brand = "Sony Ericsson";
					}
					else if(skin.Brand=="MOTO")
					{
						skin.Brand = "Motorola";
					}
				}
				skin.Save(skinFile);
			}
		}

		/// <summary>
		/// Blocks the UI until the editor closes, then reloads, so edits take effect at once. The
		/// editor opens the same relative settings.xml that LoadSettings reads.
		/// </summary>
		private void menuItemSettings_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process proc=new System.Diagnostics.Process();
			proc.EnableRaisingEvents=false;
			proc.StartInfo.FileName="notepad";
			proc.StartInfo.Arguments="settings.xml";
			proc.Start();
			proc.WaitForExit();
			LoadSettings();
		}

		/// <summary>
		/// Builds a static site under webpage. index.htm holds the res/index1.htm template, then
		/// one paragraph per skin with Download and Preview links, then res/index2.htm. Each
		/// preview page is named Brand_ModelName.htm.
		/// </summary>
		public static void ExportAsWebPage()
		{
			System.IO.Directory.CreateDirectory(".\\webpage\\res");
			System.IO.Directory.CreateDirectory(".\\webpage\\skins");
			
			String []skinFiles =System.IO.Directory.GetFiles(".\\skins","*.xml");
			
			System.IO.StreamWriter writer=new System.IO.StreamWriter(System.IO.File.Create(".\\webpage\\index.htm"));
			System.IO.StreamReader reader=new System.IO.StreamReader("./res/index1.htm");
			writer.Write(reader.ReadToEnd());
			reader.Close();

			
			
			foreach (String file in skinFiles)
			{
				// The source path already starts with .\skins\, so each copy lands in
				// webpage\skins, which is why that folder is created first.
				System.IO.File.Copy(file, ".\\webpage\\"+file,true);
				Skin skin= Skin.Load(file);
				String targetFile=skin.Brand + "_" + skin.ModelName+".htm";
				ExportSkinPage(skin,".\\webpage\\" + targetFile);
				writer.Write("<P><FONT face=\"Arial\">" + skin.Brand+"&nbsp;"+ skin.ModelName + "&nbsp;&nbsp;<A href=\"" + file +"\">Download</A>&nbsp;&nbsp;<A href=\"" + targetFile +"\">Preview</A></FONT></P>");
			}
			reader=new System.IO.StreamReader("./res/index2.htm");
			writer.Write(reader.ReadToEnd());
			reader.Close();
			writer.Close();
		}


		/// <summary>
		/// Writes a preview page between the skin1 and skin2 templates, with one PNG per piece. A
		/// piece without its own image takes piece 0's image before it is drawn.
		/// </summary>
		public static void ExportSkinPage(Skin s,String path)
		{
			System.IO.StreamWriter writer=new System.IO.StreamWriter(System.IO.File.Create(path));
			System.IO.StreamReader reader=new System.IO.StreamReader("./res/skin1.htm");
			writer.Write(reader.ReadToEnd());
			reader.Close();
			writer.Write("<p align=\"center\">");
			foreach(SkinPiece sp in s.Pieces)
			{
				if (sp.SkinImage==null)
					sp.SkinImage=s.Pieces[0].SkinImage;
				Bitmap img=new Bitmap(sp.SkinImage.Width,sp.SkinImage.Height,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				System.Drawing.Graphics g=Graphics.FromImage(img);

				g.DrawImage(sp.SkinImage,0,0);
				// Forcing alpha to 255 keeps the fill opaque. The capture area then takes the
				// transparency colour, so MakeTransparent treats it like the skin's keyed pixels.
				Color tc= Color.FromArgb(255,s.TransparencyColor);
				g.FillRectangle(new SolidBrush(tc),new Rectangle(sp.CaptureAreaOffset,sp.CaptureAreaSize));
				g.Dispose();

				if (s.IsTransparencyEnabled)
					img.MakeTransparent(s.TransparencyColor);
				String imageFile=s.Name+"_"+sp.Name+".png";
				img.Save("./webpage/res/"+imageFile, System.Drawing.Imaging.ImageFormat.Png);
				writer.Write("<img width="+img.Width + " height="+img.Height + " src=\"./res/"+imageFile+ "\"></img>");
			}

			writer.Write("</p>");
			reader=new System.IO.StreamReader("./res/skin2.htm");
			writer.Write(reader.ReadToEnd());
			reader.Close();
			writer.Close();
		}

		private void WeysForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // Stores what LoadSettings reads back: an empty skin name plus the capture size in
            // plain mode, or the skin's Name with .xml plus its mode.
            if (skin == null)
            {
                settings.SkinFileName = "";
                settings.DefaultCaptureSize = captureArea.Size;
            }
            else
            {
                settings.SkinFileName = skin.Name + ".xml";
                settings.SkinMode = skin.Mode;
            }
			settings.Position=Location;
			// Saves to the directory recorded by LoadSettings, not to the current directory at
			// exit.
			settings.Save(settings.SettingFilePath+"\\settings.xml");

		}

		private void menuItemHelp_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process proc=new System.Diagnostics.Process();
			proc.EnableRaisingEvents=false;
			// The relative file name resolves against the current directory.
			proc.StartInfo.FileName="readme.htm";
			proc.Start();
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			String aboutMsg=String.Format("Weys Version {0}\r\nCopyright (C) Lu Velvilix 2005 - 2007",System.Windows.Forms.Application.ProductVersion);
			MsgBox.Show(this,aboutMsg,"About Weys",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}

		private void WeysForm_KeyDown(object sender, KeyEventArgs e)
		{
            int step;
            // Ctrl takes precedence over Shift. The step is 100, 10 or 1 pixels.
            if ((e.Modifiers & Keys.Control) == Keys.Control)
            {
                step = 100;
            }
            else if ((e.Modifiers & Keys.Shift) == Keys.Shift)
            {
                step = 10;
            }
            else
            {
                step = 1;
            }
        
			bool enlarge=false;
			// Alt resizes only in plain mode; with a skin, Alt plus an arrow moves the window like
			// a plain arrow does.
			if ((e.Modifiers & Keys.Alt)==Keys.Alt && skin==null)
			{
                enlarge = true;
			}


			if (e.KeyCode == Keys.PageUp)
			{
				int i;
				// The empty-bodied loop stops i at the first checked item.
				for (i = 0; i < menuItemSkins.MenuItems.Count && !menuItemSkins.MenuItems[i].Checked; i++) ;
				menuItemSkins.MenuItems[i].Checked = false;
				i--;
				// Stepping below index 2 wraps to the last item, so Plain is not part of the
				// backward cycle. For example, with skins at 2..4, both 2 and Plain at 0 go to 4.
				if (i < 2)
					i = menuItemSkins.MenuItems.Count - 1;
				if (menuItemSkins.MenuItems[i].Text == "-")
					i--;
				menuItemSkins.MenuItems[i].Checked = true;
				if (menuItemSkins.MenuItems[i].Text == "Plain (Sizable)")
					ApplySkin(null);
				else
					SkinMenuItem_Click(menuItemSkins.MenuItems[i], null);

			}
			else if (e.KeyCode == Keys.PageDown)
			{
				int i;
				for (i = 0; i < menuItemSkins.MenuItems.Count && !menuItemSkins.MenuItems[i].Checked; i++) ;
				menuItemSkins.MenuItems[i].Checked = false;
				i++;
				// Passing the end wraps to the first skin at index 2. From Plain at 0, the next
				// index is the separator at 1, which the next lines skip to 2.
				if (i > menuItemSkins.MenuItems.Count - 1)
					i = 2;
				if (menuItemSkins.MenuItems[i].Text == "-")
					i++;
				menuItemSkins.MenuItems[i].Checked = true;
				if (menuItemSkins.MenuItems[i].Text == "Plain (Sizable)")
					ApplySkin(null);
				else
					SkinMenuItem_Click(menuItemSkins.MenuItems[i], null);
			}
			else if (e.KeyCode == Keys.Home)
			{
				// Home always returns to plain mode and leaves only the Plain item checked.
				foreach (MenuItem item in menuItemSkins.MenuItems)
				{
					if (item.Text=="Plain (Sizable)")
						item.Checked=true;
					else
						item.Checked = false;
				}
				ApplySkin(null);
			}
			else if (e.KeyCode == Keys.Up)
			{
				if (enlarge)
				{
					// After captureArea changes, ApplySkin(null) resets the offset and recomputes
					// the window size from it, so the direct Height change is only provisional.
					captureArea.Height-=step;
					Height-=step;
					ApplySkin(null);
				}
				else
				{
					Top-=step;
				}
			}
			else if(e.KeyCode == Keys.Down)
			{
				if (enlarge)
				{
					captureArea.Height+=step;
					Height+=step;
					ApplySkin(null);
				}
				else
				{
					Top+=step;
				}
			}
			else if (e.KeyCode == Keys.Left)
			{
				if (enlarge)
				{
					captureArea.Width-=step;
					Width-=step;
					ApplySkin(null);
				}
				else
				{
					Left-=step;
				}
			}
			else if (e.KeyCode == Keys.Right)
			{
				if (enlarge)
				{
					captureArea.Width+=step;
					Width+=step;
					ApplySkin(null);
				}
				else
				{
					Left+=step;
				}
			}

			
		}

		/// <summary>
		/// Enter applies the typed size. Other keys go to the form's handler, so arrows still move
		/// or resize the window while a box has focus.
		/// </summary>
		private void textBoxWidth_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				ApplySize();
			}
			else
			{
				WeysForm_KeyDown(sender,e);
			}
		}

		private void textBoxHeight_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				ApplySize();
			}
			else
			{
				WeysForm_KeyDown(sender,e);
			}
		}

        /// <summary>
        /// The press point inside the grip picture, used as the reference for resize drags.
        /// </summary>
        private Point mouseDownPoint = new Point(0, 0);

		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mouseDownPoint.X=e.X;
			mouseDownPoint.Y=e.Y;
		}

		private void pictureBox1_MouseEnter(object sender, System.EventArgs e)
		{
			Cursor =Cursors.SizeNWSE;
		}

		private void pictureBox1_MouseLeave(object sender, System.EventArgs e)
		{
			Cursor =Cursors.Arrow;
		}

		/// <summary>
		/// Grows the window by the cursor's offset from the press point. For example, a press at
		/// (5,5) with the cursor now at (9,2) adds 4 to the width and -3 to the height. captureArea
		/// then takes the new size minus the BANNER margins, and ApplySkin(null) refits the region.
		/// The grip is anchored bottom-right, so it moves with the corner, and each move is
		/// measured from the same spot.
		/// </summary>
		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{

				Size size = new Size(e.X-mouseDownPoint.X,e.Y - mouseDownPoint.Y);
				Size = new Size(Width + size.Width, Height + size.Height);
				captureArea.Width=Width - BANNER.Width;
				captureArea.Height = Height-BANNER.Height;
				ApplySkin(null);
			}
		}
		#endregion

	}
}
