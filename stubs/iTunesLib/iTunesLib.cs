// Stand-in for the iTunes COM interop assembly (iTunesLib) and for iTunes itself, which these
// machines lack: only the members the iTunes plug-in calls. Creating an iTunesAppClass gives a
// real COM wrapper (Marshal.ReleaseComObject works on it) around the one stand-in player below,
// whose state outlives each connection; every change is printed on standard output. As iTunes
// opens its window when a connection starts it, a connection starts the program named by
// AIRCLICK_ITUNES_PROGRAM (the stand-in window, stubs/apps), when set and no iTunes window is open.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public enum ITPlayerState
    {
        ITPlayerStateStopped = 0,
        ITPlayerStatePlaying = 1,
        ITPlayerStateFastForward = 2,
        ITPlayerStateRewind = 3
    }

    public enum ITCOMDisabledReason
    {
        ITCOMDisabledReasonOther = 0,
        ITCOMDisabledReasonDialog = 1,
        ITCOMDisabledReasonQuitting = 2
    }

    [ComImport, Guid("4a0e028e-c038-4cea-8d98-eda6125ce16d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IiTunes
    {
        void PlayPause();
        void Rewind();
        void FastForward();
        void Resume();
        void PreviousTrack();
        void NextTrack();
        ITPlayerState PlayerState { get; }
        int SoundVolume { get; set; }
    }

    [ComImport, Guid("deae98a7-d2b8-4a15-9e50-210a83a6a21e"), ClassInterface(ClassInterfaceType.None)]
    public class iTunesApp : IiTunes
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void PlayPause();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Rewind();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void FastForward();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Resume();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void PreviousTrack();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void NextTrack();
        public virtual extern ITPlayerState PlayerState
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
        }
        public virtual extern int SoundVolume
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }
    }

    /// <summary>A connection to the player.</summary>
    public class iTunesAppClass : iTunesApp
    {
        static iTunesAppClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(
                delegate (IntPtr aggregator) { return Marshal.GetIUnknownForObject(new Player()); });
        }
    }

    /// <summary>The stand-in player: one track list position, play state and volume for all connections.</summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public sealed class Player : IiTunes
    {
        private static ITPlayerState state = ITPlayerState.ITPlayerStateStopped;
        private static int track = 1;
        private static int volume = 50;

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr FindWindow(string className, string windowName);

        public Player()
        {
            string program = Environment.GetEnvironmentVariable("AIRCLICK_ITUNES_PROGRAM");
            if (program == null || FindWindow("iTunes", null) != IntPtr.Zero) return;
            System.Diagnostics.Process.Start(program);
            for (int i = 0; i < 50 && FindWindow("iTunes", null) == IntPtr.Zero; i++)
                System.Threading.Thread.Sleep(100);
        }

        public void PlayPause()
        {
            SetState(state == ITPlayerState.ITPlayerStatePlaying ? ITPlayerState.ITPlayerStateStopped : ITPlayerState.ITPlayerStatePlaying);
        }
        public void Rewind() { SetState(ITPlayerState.ITPlayerStateRewind); }
        public void FastForward() { SetState(ITPlayerState.ITPlayerStateFastForward); }
        public void Resume() { SetState(ITPlayerState.ITPlayerStatePlaying); }
        public void PreviousTrack() { SetTrack(Math.Max(1, track - 1)); }
        public void NextTrack() { SetTrack(track + 1); }

        public ITPlayerState PlayerState
        {
            get { return state; }
        }

        public int SoundVolume
        {
            get { return volume; }
            set
            {
                volume = Math.Max(0, Math.Min(100, value));
                Console.WriteLine("iTunes: volume " + volume);
            }
        }

        private static void SetState(ITPlayerState newState)
        {
            state = newState;
            Console.WriteLine("iTunes: " + state);
        }

        private static void SetTrack(int newTrack)
        {
            track = newTrack;
            Console.WriteLine("iTunes: track " + track);
        }
    }
}
