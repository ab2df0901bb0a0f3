// Stand-in for the PowerPoint COM interop assembly (namespaces PowerPoint and Microsoft.Office.Core)
// and for PowerPoint itself, which these machines lack: only the members the PowerPoint plug-in
// calls. Creating an ApplicationClass gives a real COM wrapper (Marshal.ReleaseComObject works on
// it) around the stand-in program below. It has an active presentation only when the file named
// by AIRCLICK_POWERPOINT_SLIDES exists (one slide a line); its slide show state outlives each
// connection, and every change is printed on standard output.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace PowerPoint
{
    [ComImport, Guid("a2f5e867-95b8-433e-a5a8-ce9f87fceb95"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _Application
    {
        MsoTriState Visible { get; set; }
        _Presentation ActivePresentation { get; }
    }

    [ComImport, Guid("e0f88b42-f64d-4d3b-909a-4da031c37d7e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _Presentation
    {
        SlideShowSettings SlideShowSettings { get; }
        SlideShowWindow SlideShowWindow { get; }
    }

    [ComImport, Guid("87be41d3-be8e-4b3e-b32e-66075edbbf04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface SlideShowSettings
    {
        SlideShowWindow Run();
    }

    [ComImport, Guid("e7c2ba67-4ead-49cd-89e2-e34169d67bc4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface SlideShowWindow
    {
        SlideShowView View { get; }
    }

    [ComImport, Guid("eff61db3-b02c-4e8e-b20b-b922630d37bb"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface SlideShowView
    {
        void First();
        void Last();
        void Next();
        void Previous();
    }

    [ComImport, Guid("d3bd64f0-f5d0-4694-a7c6-1b47bdf0d4ee"), ClassInterface(ClassInterfaceType.None)]
    public class Application : _Application
    {
        public virtual extern MsoTriState Visible
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }
        public virtual extern _Presentation ActivePresentation
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
        }
    }

    /// <summary>A connection to the stand-in PowerPoint.</summary>
    public class ApplicationClass : Application
    {
        static ApplicationClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(
                delegate (IntPtr aggregator) { return Marshal.GetIUnknownForObject(new StandIn()); });
        }
    }

    /// <summary>
    /// The stand-in program, its presentation and its slide show in one: slide 0 means no show runs.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public sealed class StandIn : _Application, _Presentation, SlideShowSettings, SlideShowWindow, SlideShowView
    {
        private static MsoTriState visible = MsoTriState.msoFalse;
        private static int slide = 0;

        public MsoTriState Visible
        {
            get { return visible; }
            set { visible = value; Console.WriteLine("PowerPoint: visible " + value); }
        }

        public _Presentation ActivePresentation
        {
            get
            {
                if (Slides.Length == 0) throw new COMException("No presentation is open.");
                return this;
            }
        }

        public SlideShowSettings SlideShowSettings
        {
            get { return this; }
        }

        public SlideShowWindow SlideShowWindow
        {
            get
            {
                if (slide == 0) throw new COMException("No slide show is running.");
                return this;
            }
        }

        public SlideShowView View
        {
            get { return this; }
        }

        public SlideShowWindow Run()
        {
            Show(1);
            return this;
        }

        public void First() { Show(1); }
        public void Last() { Show(Slides.Length); }
        public void Next() { Show(Math.Min(slide + 1, Slides.Length)); }
        public void Previous() { Show(Math.Max(slide - 1, 1)); }

        private static string[] Slides
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("AIRCLICK_POWERPOINT_SLIDES");
                return file != null && File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            }
        }

        private static void Show(int number)
        {
            string[] slides = Slides;
            slide = number;
            Console.WriteLine("PowerPoint: slide " + slide + " of " + slides.Length + ": " + slides[slide - 1]);
        }
    }
}
