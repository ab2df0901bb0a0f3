/*
 * Declares integer code sets for window input: window commands, app commands, scroll direction and
 * step, device sources and key-state flags. Most enums carry explicit values that must match the
 * Windows codes they mirror. ScrollDirection uses default numbering instead.
 */
namespace AirClick
{
    /// <summary>
    /// The values are the standard Windows SC_ codes carried in a WM_SYSCOMMAND wParam.
    /// </summary>
    public enum SYSCOMMAND : int
    {
	    MINIMIZE					= 0xF020, // minimize window
	    MAXIMIZE					= 0xF030, // maximize window
	    RESTORE						= 0xF120, // restore window
	    CLOSE						= 0xF060, // close window
    }

    /// <summary>
    /// Application command codes that are sent with a WM_APPCOMMAND window message.
    /// </summary>
    public enum APPCOMMAND : int
    {
        BROWSER_BACKWARD = 1,
        BROWSER_FORWARD = 2,
        BROWSER_HOME = 7,
        VOLUME_DOWN = 9,
        VOLUME_UP = 10,
        MEDIA_NEXTTRACK = 11,
        MEDIA_PREVIOUSTRACK = 12,
        MEDIA_PLAY_PAUSE = 14,
        MEDIA_PLAY = 46,
        MEDIA_PAUSE = 47,
        MEDIA_FAST_FORWARD = 49,
        MEDIA_REWIND = 50,
    }
    public enum ScrollDirection
    {
        Left,
        Right,
        Up,
        Down,
    }

    /// <summary>
    /// The values are explicit and skip numbers, so members must keep these numbers rather than use
    /// default ordering.
    /// </summary>
    public enum ScrollType
    {
        Line = 0,
        Page = 2,
        End = 6
    }

    // DEVICE
#pragma warning disable 1591
    enum DEVICE : int { KEY, MOUSE = 0x8000, OEM = 0x1000, MASK = 0xF000 }
    // KEYSTATE
    #pragma warning disable 1591
    enum KEYSTATE : int
    {
        /// <summary>
        /// Each flag is its own bit so they combine with bitwise OR; for example SHIFT | LBUTTON
        /// gives 5, and NONE means no key or button is held.
        /// </summary>
        NONE = 0,
        LBUTTON = 1,
        RBUTTON = 2,
        SHIFT = 4,
        CONTROL = 8,
        MBUTTON = 0x10,
        XBUTTON1 = 0x20,
        XBUTTON2 = 0x40
    }
#pragma warning restore 1591
}
