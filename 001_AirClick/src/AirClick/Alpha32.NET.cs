/*
 * Shows a bitmap as a borderless overlay with per-pixel transparency by pushing it to a layered
 * Win32 window through UpdateLayeredWindow, instead of normal WinForms painting. While the window
 * is hidden, the Image, Opacity, Location and Centered setters only store state. After Show, each
 * of them calls Display, which copies the current bitmap into a memory device context and hands
 * it, with a blend descriptor, to the window. Centering is recomputed from the primary screen
 * whenever the image or the Centered flag changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Microsoft.Win32;

namespace AirClick
{
    /// <summary>
    /// Its pixels come from Display rather than OnPaint; Image must be set before Size, Centered or
    /// Display are used, since they read the bitmap's dimensions.
    /// </summary>
    internal class AlphaWindow : Form
    {
        /// <summary>
        /// Public Declarations etc
        /// </summary>
        #region Public Declarations etc
        //Blend Functions
        public const int ULW_COLORKEY = 0x00000001;
        public const int ULW_ALPHA = 0x00000002;
        public const int ULW_OPAQUE = 0x00000004;

        public const byte AC_SRC_OVER = 0;
        /// <summary>
        /// Makes the blend use each pixel's own alpha channel, scaled by the constant
        /// SourceConstantAlpha.
        /// </summary>
        public const byte AC_SRC_ALPHA = 1;
        #endregion
        //API functions
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref POINT pptDst, ref SIZE psize, IntPtr hdcSrc, ref POINT pprSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL DeleteDC(IntPtr hdc);
        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL DeleteObject(IntPtr hObject);
        //API Structures
        #region Structures
        public enum BOOL : int
      {
         False = 0,
         True = 1,
      };
      public struct POINT
      {
         public int x;
         public int y;
         public POINT(int x, int y) { this.x = x; this.y = y;}
      };
      public struct SIZE
      {
         public int cx;
         public int cy;
         public SIZE(int cx, int cy) { this.cx = cx; this.cy = cy;}
      };
      [StructLayout(LayoutKind.Sequential,Pack=1)]
      private struct ARGB
      {
         public byte Blue;
         public byte Green;
         public byte Red;
         public byte Alpha;
      }
      /// <summary>
      /// The Blend Function Structure for specifying the transparency type.
      /// </summary>
      [StructLayout(LayoutKind.Sequential,Pack=1)]
      public struct BLENDFUNCTION 
      {
         public byte BlendOp;
         public byte BlendFlags;
         public byte SourceConstantAlpha;
         public byte AlphaFormat;
      }
      #endregion
      //Constants
      #region Constants
      private const int WS_EX_LAYERED = 0x00080000;
      private const int WS_EX_TOOLWINDOW = 0x00000080;
      private const int WS_EX_APPWINDOW = 0x00040000;
      private const int WS_EX_NOACTIVATE = 0x08000000;
      #endregion
      //Variables etc.
      #region Variables
      private Bitmap myImage;
      /// <summary>
      /// Passed straight as SourceConstantAlpha: 0 is fully transparent, and 255 uses each pixel's
      /// own alpha unchanged.
      /// </summary>
      private byte myOpacity;
      private POINT myLocation; 
      /// <summary>
      /// Private flag that hides the inherited Visible property inside this class; only Show and
      /// Hide change it, and setters redraw only while it is true.
      /// </summary>
      private bool Visible;
      private bool myCentered;
      #endregion
      #region Public Properties etc.
      #region Public Properties
        /// <summary>
        /// The Image Property for the AlphaWindow
        /// </summary>
        public Bitmap Image
      {//Image has to be 32bpp with Alpha in it; any other bitmap is converted to that.
         get { return myImage;}
         set 
         {
            if (value.PixelFormat != PixelFormat.Format32bppArgb)
               value = new Bitmap(value); // a 32bpp ARGB copy
            // The previous bitmap is disposed, so a bitmap passed in that was already 32bpp ARGB
            // is kept as is and becomes owned by this window, and is disposed when replaced.
            if (myImage != null)
               myImage.Dispose();
            myImage = value;
            if (Centered)
               myLocation = CenterScreenOffset(this.Size);

            if (Visible) 
               Display();
         }
      }
      /// <summary>
      /// The Opacity of the AlphaWindow
      /// </summary>
      public byte Opacity
      {
         get { return myOpacity; } 
         set 
         {
             myOpacity = value;
             if (Visible)
                 Display();
         }
      }
      /// <summary>
      /// The Location of the AlphaWindow
      /// </summary>
      public Point Location
      {
         get { return new Point(myLocation.x, myLocation.y);}
         set 
            {
                if (!Centered)
                {
                    this.myLocation.x = value.X;
                    this.myLocation.y = value.Y;
                    if (Visible)
                        Display();
                }
            }
      }
      /// <summary>
      /// The Size of the AlphaWindow (Read Only)
      /// </summary>
      public new Size Size
      {
         // Hides Form.Size with the bitmap's dimensions, which are what UpdateLayeredWindow draws;
         // it throws if no image has been set.
         get {return new Size(myImage.Width, myImage.Height);}
      }
      /// <summary>
      /// Is the form currently being displayed (Read Only)
      /// </summary>
      public bool isVisible
      {
         get { return Visible; }
      }
      /// <summary>
      /// Is the form current centered.
      /// </summary>
      public bool Centered
      {
         get { return myCentered;}
         set 
         {
             myCentered = value;
            if (value == true)
            {
               myLocation = CenterScreenOffset(this.Size);
               if (Visible)
                  Display();
            }
         }
      }

      #endregion
      #region Constructors
      /// <summary>
      /// Image is assigned before anything else, since Size and Display read the bitmap.
      /// </summary>
      public AlphaWindow(Bitmap DisplayImage, byte Opacity, Point Location)
      {
         Image = DisplayImage;
         this.Opacity = Opacity;
         this.Location = Location;
         this.DoubleBuffered = true;
      }
      public AlphaWindow(Bitmap DisplayImage, byte Opacity):this(DisplayImage, Opacity, new Point(0,0)){}

      /// <summary>
      /// The default opacity of 100 is a constant alpha of 100/255, about 39 percent, applied on
      /// top of the per-pixel alpha.
      /// </summary>
      public AlphaWindow(Bitmap DisplayImage, Point Location):this(DisplayImage, 100, Location){}

      public AlphaWindow(Bitmap DisplayImage):this(DisplayImage, 100, new Point(0,0)){}

      public AlphaWindow()
      {
          Image = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
          Opacity = 100;
          Location = new Point(0,0);
          this.DoubleBuffered = true;
      }
      #endregion
      #endregion
      /// <summary>
      /// Shows The Alpha Form
      /// </summary>
      public new void Show()
      {
         // base.Show shows the window before Display gives it content; Visible is set afterwards,
         // so setters only redraw from then on.
         base.Show();
         Display();
         Visible = true;
      }

      /// <summary>
      /// Hides The Alpha Form
      /// </summary>
      public new void Hide()
      {
         base.Hide();
         Visible = false;
      }

      private void Display()
      {
         // GetDC with a null window returns the screen's device context, used to create a
         // compatible memory context.
         IntPtr hDC = GetDC(IntPtr.Zero);
         IntPtr hNewDC = CreateCompatibleDC(hDC);
         IntPtr hBitmap = IntPtr.Zero;
         IntPtr hOldBitmap = IntPtr.Zero;

         try
         {
            hBitmap = Image.GetHbitmap(Color.FromArgb(0));
            hOldBitmap = SelectObject(hNewDC, hBitmap);

            POINT Point = new POINT(0,0);
            SIZE mySize = new SIZE(myImage.Width, myImage.Height);
            BLENDFUNCTION Blend = new BLENDFUNCTION();
            Blend.BlendOp = AC_SRC_OVER;
            Blend.BlendFlags = 0;
            Blend.SourceConstantAlpha = myOpacity;
            Blend.AlphaFormat = AC_SRC_ALPHA;
            
            // Moves the window to myLocation, sizes it to the image, and replaces its contents
            // from point 0,0 of the memory context.
            UpdateLayeredWindow(this.Handle, hDC, ref myLocation, ref mySize, hNewDC, ref Point, 0, ref Blend, ULW_ALPHA);
         }
         finally
         {
            ReleaseDC(IntPtr.Zero, hDC);
            if (hBitmap != IntPtr.Zero)
            {
               // The original bitmap is selected back before DeleteObject, since GDI does not
               // delete a bitmap still selected into a device context.
               SelectObject(hNewDC, hOldBitmap);
               DeleteObject(hBitmap);
            }
            DeleteDC(hNewDC);
         }
      }
      /// <summary>
      /// Uses integer division on both halves; for example, a 1920x1080 primary screen and a
      /// 300x201 image give X = 960 - 150 = 810 and Y = 540 - 100 = 440.
      /// </summary>
      private static POINT CenterScreenOffset(Size toOffset)
      {
          Rectangle screenBounds = Screen.PrimaryScreen.Bounds;

          int X = (screenBounds.Right - screenBounds.Left) / 2 - (toOffset.Width / 2);
          int Y = (screenBounds.Bottom - screenBounds.Top) / 2 - (toOffset.Height / 2);
          return new POINT(X, Y);
      }
      
      protected override CreateParams CreateParams
      {
         get
         {
            CreateParams createParams = base.CreateParams;
            // WS_EX_LAYERED is required for UpdateLayeredWindow to work on this window,
            // WS_EX_NOACTIVATE keeps it from taking focus, and WS_EX_TOOLWINDOW keeps it off the
            // taskbar.
            createParams.ExStyle |= WS_EX_LAYERED | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW;
            return createParams;
         }
      }
    }
}
