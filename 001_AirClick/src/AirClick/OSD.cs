/*
 * Shows a short-lived, topmost on-screen message with a rounded, textured background. The message
 * stacks up to three elements: text, one of the resource icons and a progress bar. Initialize must
 * run once first: it sets the timing constants, works out the per-tick fade steps, builds the
 * window and then the timers, which run their ticks through that window. Each Display overload
 * stores the elements and calls Display(), which measures the final size and draws the elements
 * into ElementsImage. If the window is hidden it is shown at once; if it is visible a resize
 * transition starts instead; either way a fade-in starts. Finishing the fade-in starts the display
 * countdown, and when it runs out a fade-out hides the window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Timers;
using System.ComponentModel;
using AirClick.Properties;

namespace AirClick
{
    /// <summary>
    /// Nothing too special - just the usual 'OSD' style class that AirClick
    /// calls when a command has executed
    /// </summary>
    public static class OSD
    {
        //variables to play with the initial calculation
        private static uint FadeInTime;
        /// <summary>
        /// Timing settings in milliseconds, set in Initialize and used directly as timer intervals.
        /// </summary>
        private static uint FadeOutTime;
        private static uint DisplayTime;
        /// <summary>
        /// The unit is pixels per axis on each transition tick, and a tick fires every 10 ms.
        /// </summary>
        private static uint TransitionSpeed; //Bigger number == Faster
        /// <summary>
        /// Only used in Initialize to work out the fade steps; the timer intervals derived from
        /// them come out near 1000 / FPS ms.
        /// </summary>
        private static uint FPS;

        //global variables required for calculation.
        private static byte FadeInInc;
        /// <summary>
        /// Opacity units removed on each fade-out tick; it is forced to at least 1 so the fade can
        /// end.
        /// </summary>
        private static byte FadeOutInc;
        private static string DisplayText;
        /// <summary>
        /// The measured text size, including the shadow offset; it is only read while DisplayText
        /// is non-empty.
        /// </summary>
        private static Size DisplayTextSize;
        private static DisplayGraphic Picture;
        private static bool ProgressBar;
        /// <summary>
        /// The filled fraction of the bar, capped at 1 by the Display overloads.
        /// </summary>
        private static float Progress;
        private static Size ProgressBarSize;
        /// <summary>
        /// The opacity a finished fade-in reaches, which is fully opaque.
        /// </summary>
        private static byte Opacity;
        /// <summary>
        /// The lower bound for the window size; an empty display stays at 30x30 with no padding.
        /// </summary>
        private static Size MinimumSize;
        private static int VertBorderPadding;
        private static int HorzBorderPadding;
        private static int ElementPadding;
        private static int XShadowOffset;
        private static int YShadowOffset;
        private static Font TextFont;
        private static StringFormat TextFormat;
        private static Brush BGBrush;
        private static Brush WhiteBrush;
        private static Pen WhitePen;
        private static Pen BGPen;
        private static int BGCurve;
        /// <summary>
        /// The size the window must end up at; Transition_Elapsed steps toward it and
        /// UpdateDisplayWindow compares against it.
        /// </summary>
        private static Size FinalSize;
        /// <summary>
        /// The elements drawn at full size on a transparent bitmap, with no background; a new one
        /// is made for each new message.
        /// </summary>
        private static Bitmap ElementsImage;
        /// <summary>
        /// The frame currently handed to the window; its size is the current size during a
        /// transition.
        /// </summary>
        private static Bitmap ImageToDisplay;
        private static AlphaWindow DisplayWindow;
        private static System.Timers.Timer FadeInTimer;
        private static System.Timers.Timer FadeOutTimer;
        private static System.Timers.Timer DisplayTimer;
        private static System.Timers.Timer TransitionTimer;

        /// <summary>
        /// The order must match DisplayGraphic, because (byte)Picture is used as the index; none is
        /// 11, past the end, so every use checks for none first.
        /// </summary>
        private static readonly Image[] PictureArray = 
        {
            Resources.bz_play, Resources.bz_pause, Resources.bz_stop, 
            Resources.bz_prev, Resources.bz_rew, Resources.bz_next, 
            Resources.bz_ff, Resources.bz_volume, Resources.bz_mute,
            Resources.bz_voldown, Resources.bz_playpause
        };

        public enum DisplayGraphic
        {
            play,
            pause,
            stop,
            prev,
            rewind,
            next,
            ff,
            volup,
            mute,
            voldown,
            playpause,
            none
        }

        /// <summary>
        /// Exposes the window so the timers' Elapsed handlers run on its thread; it is null until
        /// InitializeAlphaWindow has run.
        /// </summary>
        public static ISynchronizeInvoke Synchronizer
        {
            get
            {
                return DisplayWindow;
            }
        }

        public static void Initialize()
        {
            FadeInTime = 200;
            FadeOutTime = 1000;
            DisplayTime = 4000;
            TransitionSpeed = 10;
            FPS = 25; //Feel free to play :)

            DisplayText = "";
            ProgressBarSize = new Size(150, 15);
            Opacity = 255;

            // Gives the opacity step per tick so the fade lasts its set time at FPS ticks per
            // second, for example 255 * 1000 / (25 * 200) = 51 for fade-in and 255000 / 25000 =
            // 10.2, rounded to 10, for fade-out.
            FadeInInc = (byte)Math.Round((float)(Opacity * 1000) / (float)(FPS * FadeInTime));
            // A long fade time can round down to 0; keeping at least 1 lets the fade finish and
            // keeps 255 / FadeInInc in InitializeTimers from dividing by zero.
            if (FadeInInc == 0) FadeInInc = 1;
            FadeOutInc = (byte)Math.Round((float)(Opacity * 1000) / (float)(FPS * FadeOutTime));
            if (FadeOutInc == 0) FadeOutInc = 1;

            MinimumSize = new Size(30, 30);
            FinalSize = new Size(MinimumSize.Width, MinimumSize.Height);
            VertBorderPadding = 15;
            HorzBorderPadding = 10;
            ElementPadding = 5;
            XShadowOffset = 2;
            YShadowOffset = 2;
            TextFont = new Font("Arial", 30, FontStyle.Bold, GraphicsUnit.Pixel);
            TextFormat = new StringFormat();
            TextFormat.Alignment = StringAlignment.Center;

            Image BGImage = Resources.littleblacksquare;
            BGBrush = new TextureBrush(BGImage);
            WhiteBrush = new SolidBrush(Color.White);
            WhitePen = new Pen(Color.White, 1);
            BGPen = new Pen(BGBrush, 2);
            BGCurve = 40;

            // Must come before InitializeTimers, which reads Synchronizer from this window.
            InitializeAlphaWindow();

            // These placeholder bitmaps exist so that the first Display and UpdateDisplayWindow
            // have something to dispose.
            ElementsImage = new Bitmap(MinimumSize.Width, MinimumSize.Height, PixelFormat.Format32bppArgb);
            ImageToDisplay = new Bitmap(MinimumSize.Width, MinimumSize.Height, PixelFormat.Format32bppArgb);
           
            InitializeTimers();
        }

        private static void InitializeAlphaWindow()
        {
            DisplayWindow = new AlphaWindow();
            DisplayWindow.MaximizeBox = false;
            DisplayWindow.MinimizeBox = false;
            DisplayWindow.ControlBox = false;
            DisplayWindow.FormBorderStyle = FormBorderStyle.None;
            DisplayWindow.Name = "ACOSD";
            DisplayWindow.Centered = true;
            DisplayWindow.Opacity = 0; // When it appears, it should be invisible
            DisplayWindow.StartPosition = FormStartPosition.Manual;
            DisplayWindow.Text = "AirClick Display";
            DisplayWindow.TopMost = true;
            DisplayWindow.ShowInTaskbar = false;
        }

        private static void InitializeTimers()
        {
            //divided by maximum opacity (255) / the FadeInInc (min 1);
            //this gives the number of loops that need to be made before the fading is done
            //BUT we have to check if the number is bigger than 0, because if it's 0 the timer can't be initialized

            if (FadeInTime / (255 / FadeInInc) > 0)
            {
                // Uses integer division; with the defaults, 200 / (255 / 51) = 200 / 5 = 40 ms per
                // step.
                FadeInTimer = new System.Timers.Timer(FadeInTime / (255 / FadeInInc));
            }
            else //There needs to be *a* timer either way so that the fading can be done
            {
                FadeInTimer = new System.Timers.Timer(1);
            }
            FadeInTimer.Enabled = false;
            FadeInTimer.AutoReset = true;
            FadeInTimer.SynchronizingObject = Synchronizer;
            FadeInTimer.Elapsed += new ElapsedEventHandler(FadeIn_Elapsed);

            if (FadeOutTime / (255 / FadeOutInc) > 0)
            {
                // With the defaults, 1000 / (255 / 10) = 1000 / 25 = 40 ms per step, 25 steps in
                // all.
                FadeOutTimer = new System.Timers.Timer(FadeOutTime / (255 / FadeOutInc));
            }
            else //There needs to be *a* timer either way so that the fading can be done
            {
                FadeOutTimer = new System.Timers.Timer(1);
            }
            FadeOutTimer.Enabled = false;
            FadeOutTimer.AutoReset = true;
            FadeOutTimer.SynchronizingObject = Synchronizer;
            FadeOutTimer.Elapsed += new ElapsedEventHandler(FadeOut_Elapsed);

            if (DisplayTime > 0)
            {
                DisplayTimer = new System.Timers.Timer(DisplayTime);
            }
            else
            {
                // The 1 ms fallback only exists so the timer can be built; Displayed never starts
                // it when DisplayTime is 0.
                DisplayTimer = new System.Timers.Timer(1);
            }
            DisplayTimer.Enabled = false;
            DisplayTimer.AutoReset = true;
            DisplayTimer.SynchronizingObject = Synchronizer;
            DisplayTimer.Elapsed += new ElapsedEventHandler(Display_Elapsed);

            //The TransitionInInc will never be bigger than 255,
            //But the speed of repetition of this function is *highly* 
            //Processor dependant
            TransitionTimer = new System.Timers.Timer(10);
            // The 10 ms interval is fixed; TransitionSpeed changes the step size, not the tick
            // rate.
            TransitionTimer.Enabled = false;
            TransitionTimer.AutoReset = true;
            TransitionTimer.SynchronizingObject = Synchronizer;
            TransitionTimer.Elapsed += new ElapsedEventHandler(Transition_Elapsed);            
        }

        private static Size CalculateTextSize(string theText, Font theFont)
        {
            // Measures on a throwaway 1x1 bitmap only to get a Graphics object; the shadow offsets
            // are then added so the drop shadow fits inside the measured area.
            Bitmap measure = new Bitmap(1, 1);
            Graphics test = Graphics.FromImage(measure);
            Size TextSize = Size.Round(test.MeasureString(theText, theFont));
            test.Dispose();
            test = null;
            measure.Dispose();

            return new Size(TextSize.Width + XShadowOffset, TextSize.Height + YShadowOffset);
        }

        private static int CalculateWidth()
        {
            // For example, text 200 px wide with a progress bar gives max(30, 200, 152) + 2 * 10 =
            // 220; with no elements the result is 30 and no padding is added.
            int BiggestWidth = MinimumSize.Width;
            if (DisplayText != "" && DisplayTextSize.Width > BiggestWidth)
            {
                BiggestWidth = DisplayTextSize.Width;
            }
            if (Picture != DisplayGraphic.none
                && PictureArray[(byte)Picture].Width > BiggestWidth)
            {
                BiggestWidth = PictureArray[(byte)Picture].Width;
            }
            if (ProgressBar && ProgressBarSize.Width + XShadowOffset > BiggestWidth)
            {
                BiggestWidth = ProgressBarSize.Width + XShadowOffset;
            }
            if (DisplayText != "" || Picture != DisplayGraphic.none || ProgressBar)
            {
                BiggestWidth += 2 * HorzBorderPadding;
            }
            return BiggestWidth;
        }

        private static int CalculateHeight()
        {
            // For example, text 40 px high plus a bar gives 40 + (15 + 2) + 2 * 15 + 1 * 5 = 92;
            // the result is never below 30.
            int NewHeight = 0;
            int ElementCount = 0;
            if (DisplayText != "")
            {
                NewHeight += DisplayTextSize.Height;
                ElementCount++;
            }
            if (Picture != DisplayGraphic.none)
            {
                NewHeight += (PictureArray[(byte)Picture].Height);
                ElementCount++;
            }
            if (ProgressBar)
            {
                NewHeight += ProgressBarSize.Height;
                NewHeight += YShadowOffset;
                ElementCount++;
            }
            if (ElementCount > 0)
            {
                NewHeight += 2 * VertBorderPadding;
                NewHeight += (ElementCount - 1) * ElementPadding;
            }

            if (NewHeight > MinimumSize.Height)
            {
                return NewHeight;
            }
            else
            {
                return MinimumSize.Height;
            }
        }

        private static int HorzCenterOffset(int width, Rectangle area)
        {
            // Gives the left edge that centers an item inside area; for example, width 150 in a
            // 220-wide area gives 110 - 75 = 35.
            return ((area.Right - area.Left) / 2 - width / 2);
        }

        private static int VertCenterOffset(int height, Rectangle area)
        {
            return ((area.Bottom - area.Top) / 2 - height / 2);
        }

        private static Point CenterScreenOffset(Size toOffset)
        {
            // Centers on the primary screen; this is only used to line up a transition frame and
            // ElementsImage relative to each other.
            return new Point(HorzCenterOffset(toOffset.Width, Screen.PrimaryScreen.Bounds),
                VertCenterOffset(toOffset.Height, Screen.PrimaryScreen.Bounds));
        }

        //This function should only get called when the ElementsImage needs to be
        //different, e.g. when displaying another message...etc...
        private static Bitmap DrawElementsImage()
        {
            // The running y position; each element drawn moves it down by its height plus
            // ElementPadding.
            int PositionOffset = VertBorderPadding;

            Bitmap NewElementsImage = new Bitmap(CalculateWidth(), CalculateHeight(), PixelFormat.Format32bppArgb);
            Graphics pen = Graphics.FromImage(NewElementsImage);
            //Drawing the text string and its drop shadow
            if (DisplayText != "")
            {
                // Width 0 gives the center x, since centered alignment centers the string around
                // the point passed in.
                int HorzStart = HorzCenterOffset(0, Rectangle.Round(pen.VisibleClipBounds));
                //Shadow
                pen.DrawString(DisplayText, TextFont, BGBrush, HorzStart + XShadowOffset, PositionOffset + YShadowOffset, TextFormat);
                //Real Text
                pen.DrawString(DisplayText, TextFont, WhiteBrush, HorzStart, PositionOffset, TextFormat);

                PositionOffset += DisplayTextSize.Height + ElementPadding;
            }

            if (Picture != DisplayGraphic.none)
            {
                int HorzStart = HorzCenterOffset(PictureArray[(byte)Picture].Width, Rectangle.Round(pen.VisibleClipBounds));

                pen.DrawImage(PictureArray[(byte)Picture], 
                    HorzStart, PositionOffset, PictureArray[(byte)Picture].Width,
                    PictureArray[(byte)Picture].Height);

                PositionOffset += PictureArray[(byte)Picture].Height + ElementPadding;
            }

            if (ProgressBar)
            {
                int HorzStart = HorzCenterOffset(ProgressBarSize.Width, Rectangle.Round(pen.VisibleClipBounds));
                // For example, 0.4 * 150 gives 60 px of fill, truncated to an int when filled.
                float ProgressWidth = ProgressBarSize.Width * Progress;

                //shadow
                pen.DrawRectangle(BGPen, HorzStart + XShadowOffset, PositionOffset + YShadowOffset,
                    ProgressBarSize.Width, ProgressBarSize.Height);
                // The shadow is drawn before the real bar, so the white bar sits on top of it,
                // offset by 2 px.
                pen.FillRectangle(BGBrush, HorzStart + XShadowOffset, PositionOffset + YShadowOffset,
                    (int)ProgressWidth, ProgressBarSize.Height);

                //Real bar
                pen.DrawRectangle(WhitePen, HorzStart, PositionOffset,
                    ProgressBarSize.Width, ProgressBarSize.Height);
                pen.FillRectangle(WhiteBrush, HorzStart, PositionOffset,
                    (int)ProgressWidth, ProgressBarSize.Height);
            }

            pen.Dispose();
            pen = null;

            return NewElementsImage;
        }

        private static GraphicsPath GetRoundedRect(Size BGSize, int curveDim)
        {
            curveDim *= 2;
            // Shrinking by 1 puts the right and bottom arcs on the last pixel row and column
            // instead of past them.
            BGSize = new Size(BGSize.Width - 1, BGSize.Height - 1);

            GraphicsPath outlinePath = new GraphicsPath(FillMode.Winding);
            // Each corner arc uses a 40x40 box, so the corners have a radius of 20; the path joins
            // the arcs with straight edges and CloseFigure ends it.
            outlinePath.AddArc(0, 0, BGCurve, BGCurve, 180, 90);
            outlinePath.AddArc(BGSize.Width - BGCurve, 0, BGCurve, BGCurve, 270, 90);
            outlinePath.AddArc(BGSize.Width - BGCurve, BGSize.Height - BGCurve, BGCurve, BGCurve, 0, 90);
            outlinePath.AddArc(0, BGSize.Height - BGCurve, BGCurve, BGCurve, 90, 90);
            outlinePath.CloseFigure();

            return outlinePath;
        }

        private static Rectangle GetRelationalIntersection(Rectangle MainRect, Rectangle IntersectingRect)
        {
            // The overlap is given relative to MainRect's corner; for example, Main (10,10,100,50)
            // and other (30,0,40,80) meet at (30,10,40,50), which becomes (20,0,40,50).
            Rectangle returnRect = Rectangle.Intersect(MainRect, IntersectingRect);
            returnRect.Offset(-MainRect.X, -MainRect.Y);

            return returnRect;
        }

        //Update the window with the things "inside" the window
        //The Elements Image
        private static void UpdateDisplayWindow(Size size)
        {
            GraphicsPath BGPath = GetRoundedRect(size, BGCurve);

            ImageToDisplay.Dispose();
            ImageToDisplay = null;
            ImageToDisplay = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            Graphics pen = Graphics.FromImage(ImageToDisplay);
            
            //Exclude everything outside the corners of the rounded rectangle
            Region mainRegion = new Region(pen.VisibleClipBounds);
            // The region becomes everything outside the rounded rectangle; excluding it from the
            // clip limits all drawing below to the inside of the curve.
            mainRegion.Exclude(BGPath);
            // A bounded clip first: libgdiplus (Mono) cannot exclude a path from the unbounded one.
            pen.SetClip(pen.VisibleClipBounds);
            pen.ExcludeClip(mainRegion);

            // The textured background is filled first, so the elements are drawn over it.
            pen.FillPath(BGBrush, BGPath);

            //If the size isn't the final size,
            //We need to draw an excerpt of the ElementsImage
            if (size.Width != FinalSize.Width || size.Height != FinalSize.Height)
            {
                // Mid-transition, the frame and ElementsImage are both treated as centered on the
                // screen, and only their overlap is copied. For example, on a 1920x1080 screen a
                // 100x60 frame sits at (910,510) and a 220x92 image at (850,494). The image is
                // cropped at (60,16,100,60) and drawn at (0,0,100,60) in the frame.
                Rectangle OutputRect =
                new Rectangle(CenterScreenOffset(size), size);
                Rectangle ElementsSize =
                    new Rectangle(CenterScreenOffset(ElementsImage.Size), ElementsImage.Size);
                Image clipImage = ElementsImage.Clone(GetRelationalIntersection(ElementsSize, OutputRect),
                                                      PixelFormat.Format32bppArgb);
                pen.DrawImage(clipImage,
                    GetRelationalIntersection(OutputRect, ElementsSize));
                clipImage.Dispose();
                clipImage = null;
            }
            else
            {
                // At the final size the two bitmaps match, so the whole image is drawn at the
                // origin.
                pen.DrawImage(ElementsImage, 0, 0, ElementsImage.Size.Width, ElementsImage.Size.Height);
            }
            
            mainRegion.Dispose();
            mainRegion = null;
            BGPath.Dispose();
            BGPath = null;
            pen.Dispose();
            pen = null;
            // Passes the new frame to the window; the next transition tick reads its size as the
            // current size.
            DisplayWindow.Image = ImageToDisplay;
        }

        private static void FadeIn_Elapsed(object sender, ElapsedEventArgs e)
        {
            // From 0 with a step of 51, the opacity goes 51, 102, 153, 204, 255; the next tick
            // finds a gap of 0, stops, and starts the display countdown.
            if (Opacity - DisplayWindow.Opacity >= FadeInInc)
            {
                DisplayWindow.Opacity += FadeInInc;
            }
            else
            {
                FadeInTimer.Stop();
                DisplayWindow.Opacity = Opacity;
                Displayed();
            }
        }

        private static void FadeOut_Elapsed(object sender, ElapsedEventArgs e)
        {
            // From 255 with a step of 10, the opacity falls to 5 after 25 ticks; 5 is not above
            // 10, so the fade sets 0 and hides the window.
            if (DisplayWindow.Opacity > FadeOutInc)
            {
                DisplayWindow.Opacity -= FadeOutInc;
            }
            else
            {
                FadeOutTimer.Stop();
                DisplayWindow.Opacity = 0;
                DisplayWindow.Hide();
            }
        }

        private static void Transition_Elapsed(object sender, ElapsedEventArgs e)
        {
            int TransitionInInc = (int)TransitionSpeed;

            // Each axis moves by at most TransitionSpeed per tick and snaps once it is within one
            // step; for example, width 200 toward 150 goes 190, 180, 170, 160, 150.
            if (ImageToDisplay.Size != FinalSize)
            {
                Size NewSize = new Size();
                if (ImageToDisplay.Size.Width >= FinalSize.Width + TransitionInInc)
                {
                    NewSize.Width = ImageToDisplay.Size.Width - TransitionInInc;
                }
                else if (ImageToDisplay.Size.Width <= FinalSize.Width - TransitionInInc)
                {
                    NewSize.Width = ImageToDisplay.Size.Width + TransitionInInc;
                }
                else
                {
                    NewSize.Width = FinalSize.Width;
                }

                if (ImageToDisplay.Size.Height >= FinalSize.Height + TransitionInInc)
                {
                    NewSize.Height = ImageToDisplay.Size.Height - TransitionInInc;
                }
                else if (ImageToDisplay.Size.Height <= FinalSize.Height - TransitionInInc)
                {
                    NewSize.Height = ImageToDisplay.Size.Height + TransitionInInc;
                }
                else
                {
                    NewSize.Height = FinalSize.Height;
                }

                UpdateDisplayWindow(NewSize);
            }
            else
            {
                // This tick only runs once the size already matches; it stops the timer and
                // redraws at the final size.
                TransitionTimer.Stop();
                UpdateDisplayWindow(FinalSize);
            }
        }

        private static void Display_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer auto-resets, so it is stopped here to fire only once per showing.
            DisplayTimer.Stop();
            FadeOut();
        }

        #region Tasks
        //Provide a counter-invocable interface
        private static void FadeIn()
        {
            // Stopping both timers lets a new message cut short a running fade-out or restart the
            // countdown.
            DisplayTimer.Stop(); 
            FadeOutTimer.Stop(); 

            if (FadeInTime > 0)
            {
                // If the window is already fully opaque, the first tick finishes at once and
                // Displayed starts a fresh countdown.
                FadeInTimer.Start();
            }
            else
            {
                DisplayWindow.Opacity = Opacity;
                Displayed();
            }
        }

        private static void FadeOut()
        {
            if (FadeOutTime > 0)
            {
                FadeOutTimer.Start();
            }
            else
            {
                DisplayWindow.Opacity = 0;
                DisplayWindow.Hide();
            }
        }

        private static void Displayed()
        {
            if (DisplayTime > 0)
            {
                DisplayTimer.Start();
            }
        }

        private static void Transition()
        {
            // A speed of 0 skips the animation and jumps straight to the final size.
            if (TransitionSpeed > 0)
            {
                TransitionTimer.Start();
            }
            else
            {
                UpdateDisplayWindow(FinalSize);
            }
        }
        #endregion

        public static void Display()
        {
            // FinalSize must be set before the transition or redraw below, since both compare
            // against it.
            FinalSize.Width = CalculateWidth();
            FinalSize.Height = CalculateHeight();

            // The old elements bitmap is disposed before a new one is drawn for the current text,
            // picture and bar.
            ElementsImage.Dispose();
            ElementsImage = null;
            ElementsImage = DrawElementsImage();

            // A visible window animates from its current frame size; a hidden one is drawn at full
            // size before it appears, while its opacity is still 0.
            if (DisplayWindow.isVisible)
            {
                Transition();
            }
            else
            {
                UpdateDisplayWindow(FinalSize);
                DisplayWindow.Show();
            }
            // Always fades in, which also resumes from the current opacity if a fade-out was
            // partway through.
            FadeIn();
        }
        public static void Display(string message, DisplayGraphic graphic, float progressPercent)
        {
            DisplayText = message;
            DisplayTextSize = CalculateTextSize(message, TextFont);
            Picture = graphic;
            ProgressBar = true;
            // Values above 1.0 are capped, so the fill never goes past the outline.
            if (progressPercent <= 1.0) Progress = progressPercent;
            else Progress = 1;

            Display();
        }
        public static void Display(string message, DisplayGraphic graphic)
        {
            DisplayText = message;
            DisplayTextSize = CalculateTextSize(message, TextFont);
            Picture = graphic;
            // Turning off the bar removes it from both size calculations and from the drawing.
            ProgressBar = false;

            Display();
        }
        public static void Display(string message, float progressPercent)
        {
            Display(message, DisplayGraphic.none, progressPercent);
        }
        public static void Display(string message)
        {
            Display(message, DisplayGraphic.none);
        }
        public static void Display(DisplayGraphic graphic, float progressPercent)
        {
            // An empty string means no text element, so no text height or width is counted.
            Display("", graphic, progressPercent);
        }
        public static void Display(DisplayGraphic graphic)
        {
            Display("", graphic);
        }
        public static void Display(float progressPercent)
        {
            Display("", DisplayGraphic.none, progressPercent);
        }
        
        public static void Dispose()
        {
            // The timers are closed before the bitmaps and the window they draw into are disposed.
            FadeInTimer.Close();
            FadeOutTimer.Close();
            TransitionTimer.Close();
            DisplayTimer.Close();
            foreach (Image img in PictureArray)
                img.Dispose(); 

            ElementsImage.Dispose();
            ImageToDisplay.Dispose();
            DisplayWindow.Dispose();
        }
    }
}
