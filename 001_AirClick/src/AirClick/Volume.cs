using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace AirClick
{
    /// <summary>
    /// Reads and sets the master speaker volume through the winmm mixer API. Each call opens mixer
    /// 0, works on the speakers destination line and closes the mixer again.
    /// </summary>
    public class Volume
    {
        const int MMSYSERR_NOERROR = 0;
        const int MAXPNAMELEN = 32;
        const int MIXER_SHORT_NAME_CHARS = 16;
        const int MIXER_LONG_NAME_CHARS = 64;
        const int MIXER_GETLINEINFOF_COMPONENTTYPE = 0x3;
        const int MIXERLINE_COMPONENTTYPE_SRC_FIRST = 0x1000;
        const int MIXERLINE_COMPONENTTYPE_DST_FIRST = 0x0;
        const int MIXERLINE_COMPONENTTYPE_DST_SPEAKERS = 4;
        const int MIXERLINE_COMPONENTTYPE_SRC_MICROPHONE = 4099;
        const int MIXERLINE_COMPONENTTYPE_SRC_LINE = 4098;
        const int MIXER_GETCONTROLDETAILSF_VALUE = 0x00000000;
        const int MIXERCONTROL_CT_CLASS_FADER = 0x50000000;
        const int MIXERCONTROL_CT_UNITS_UNSIGNED = 0x00030000;
        const int MIXERCONTROL_CONTROLTYPE_FADER = (MIXERCONTROL_CT_CLASS_FADER | MIXERCONTROL_CT_UNITS_UNSIGNED);
        const int MIXERCONTROL_CONTROLTYPE_VOLUME = (MIXERCONTROL_CONTROLTYPE_FADER + 1);
        const int MIXER_GETLINECONTROLSF_ONEBYTYPE = 0x00000002;
        const int MIXER_SETCONTROLDETAILSF_VALUE = 0x00000000;

        /// <summary>
        /// Field order and string sizes must match the native ANSI layout, since cbStruct is set
        /// from Marshal.SizeOf and the mixer fills the struct in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MIXERLINE
        {
            public int cbStruct;
            public int dwDestination;
            public int dwSource;
            public int dwLineID;
            public int fdwLine;
            public IntPtr dwUser;
            public int dwComponentType;
            public int cChannels;
            public int cConnections;
            public int cControls;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)]
            public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
            public string szName;

            public int dwType;
            public int dwDeviceID;
            public int wMid;
            public int wPid;
            public int vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
            public string szPname;
        }

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerClose(IntPtr hmx);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerGetControlDetailsA(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, int fdwDetails);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerGetLineControlsA(IntPtr hmxobj, ref MIXERLINECONTROLS pmxlc, int fdwControls);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerGetLineInfoA(IntPtr hmxobj, ref MIXERLINE pmxl, int fdwInfo);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerOpen(out IntPtr phmx, int uMxId, IntPtr dwCallback, IntPtr dwInstance, int fdwOpen);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerSetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, int fdwDetails);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MIXERCONTROL
        {
            public int cbStruct;//size in bytes of MIXERCONTROL
            public int dwControlID;// unique control id for mixer device
            public int dwControlType;//MIXERCONTROL_CONTROLTYPE_xxx
            public int fdwControl; //MIXERCONTROL_CONTROLF_xxx
            public int cMultipleItems;// if MIXERCONTROL_CONTROLF_MULTIPLE

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)]
            public string szShortName;//short name of control
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
            public string szName;//long name of control

            public int lMinimum;
            public int lMaximum;

            /// <summary>
            /// Only a single int is declared here, so Marshal.SizeOf of this struct is smaller than
            /// the buffer handed to the mixer below.
            /// </summary>
            [MarshalAs(UnmanagedType.U4, SizeConst = 10)]
            public int reserved;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MIXERLINECONTROLS
        {
            public int cbStruct;        /* size in bytes of MIXERLINECONTROLS */
            public int dwLineID;        /* line id (from MIXERLINE.dwLineID) */
            public int dwControl;   /* MIXER_GETLINECONTROLSF_ONEBYID or MIXER_GETLINECONTROLSF_ONEBYTYPE */
            public int cControls;   /* count of controls pmxctrl points to */
            public int cbmxctrl;    /* size in bytes of _one_ MIXERCONTROL */
            public IntPtr pamxctrl; /* pointer to first MIXERCONTROL array */
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MIXERCONTROLDETAILS
        {
            public int cbStruct;       /* size in bytes of MIXERCONTROLDETAILS */
            public int dwControlID;    /* control id to get/set details on */
            public int cChannels;      /* number of channels in paDetails array */
            public IntPtr item;        /* hwndOwner or cMultipleItems */
            public int cbDetails;      /* size of _one_ details_XX struct */
            public IntPtr paDetails;   /* pointer to array of details_XX structs */
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MIXERCONTROLDETAILS_UNSIGNED
        {
            public int dwValue;    /* value of the control */
        }

        /// <summary>
        /// Looks up the control of ctrlType on the line with componentType and reads its current
        /// value. Returns true only if the line and the control were both found; vCurrentVol stays
        /// -1 if the line lookup or the read fails.
        /// </summary>
        private static bool GetVolumeControl(IntPtr hmixer, int componentType, int ctrlType, out MIXERCONTROL mxc, out int vCurrentVol)
        {
            MIXERLINECONTROLS mlc = new MIXERLINECONTROLS();
            MIXERLINE ml = new MIXERLINE();
            MIXERCONTROLDETAILS mcd = new MIXERCONTROLDETAILS();
            MIXERCONTROLDETAILS_UNSIGNED mcdu = new MIXERCONTROLDETAILS_UNSIGNED();
            mxc = new MIXERCONTROL();
            vCurrentVol = -1;

            // Get dwLineID
            ml.cbStruct = Marshal.SizeOf(ml);
            ml.dwComponentType = componentType;
            int rc = mixerGetLineInfoA(hmixer, ref ml, MIXER_GETLINEINFOF_COMPONENTTYPE);

            if (MMSYSERR_NOERROR == rc)
            {
                // Get line control
                int sizeOfMixerControl = 152;    // Warning! You need to make this bigger than your actual MIXERCONTROL size
                int cbText = Marshal.SizeOf(typeof(MIXERCONTROL));
                mlc.pamxctrl = Marshal.AllocCoTaskMem(sizeOfMixerControl);
                mlc.cbStruct = Marshal.SizeOf(mlc);
                mlc.dwLineID = ml.dwLineID;
                mlc.dwControl = ctrlType;
                mlc.cControls = 1;
                mlc.cbmxctrl = sizeOfMixerControl;
                mxc.cbStruct = sizeOfMixerControl;
                rc = mixerGetLineControlsA(hmixer, ref mlc, MIXER_GETLINECONTROLSF_ONEBYTYPE);
                bool bRc;
                if (MMSYSERR_NOERROR == rc)
                {
                    bRc = true;
                    // mxc is only filled on success. On failure its control ID stays 0 and the
                    // details query below still runs with that ID.
                    mxc = (MIXERCONTROL)Marshal.PtrToStructure(mlc.pamxctrl, typeof(MIXERCONTROL));
                }
                else
                {
                    bRc = false;
                }
                Marshal.FreeCoTaskMem(mlc.pamxctrl);

                // Get Control Value
                int sizeOfMixerControlDetails = Marshal.SizeOf(typeof(MIXERCONTROLDETAILS));
                int sizeOfMixerControlDetailsUnsigned = Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_UNSIGNED));
                mcd.cbStruct = sizeOfMixerControlDetails;
                mcd.dwControlID = mxc.dwControlID;
                mcd.paDetails = Marshal.AllocCoTaskMem(sizeOfMixerControlDetailsUnsigned);
                mcd.cChannels = 1;
                mcd.item = IntPtr.Zero;
                mcd.cbDetails = sizeOfMixerControlDetailsUnsigned;

                rc = mixerGetControlDetailsA(hmixer, ref mcd, MIXER_GETCONTROLDETAILSF_VALUE);
                // The buffer holds a value only when the query succeeded.
                mcdu = (MIXERCONTROLDETAILS_UNSIGNED)Marshal.PtrToStructure(
                    mcd.paDetails, typeof(MIXERCONTROLDETAILS_UNSIGNED));
                Marshal.FreeCoTaskMem(mcd.paDetails);
                if (MMSYSERR_NOERROR == rc)
                    vCurrentVol = mcdu.dwValue;
                return bRc;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one value to all channels of the control, because cChannels is 1. Returns true
        /// only when the mixer reports no error.
        /// </summary>
        private static bool SetVolumeControl(IntPtr hmixer, MIXERCONTROL mxc, int volume)
        {
            bool bRc;
            MIXERCONTROLDETAILS mcd = new MIXERCONTROLDETAILS();
            MIXERCONTROLDETAILS_UNSIGNED mcdu = new MIXERCONTROLDETAILS_UNSIGNED();
            mcd.item = IntPtr.Zero;
            mcd.dwControlID = mxc.dwControlID;
            mcd.cbStruct = Marshal.SizeOf(mcd);
            mcd.cbDetails = Marshal.SizeOf(mcdu);
            mcd.cChannels = 1;
            mcdu.dwValue = volume;
            mcd.paDetails = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_UNSIGNED)));
            // The value must be copied into unmanaged memory because the mixer reads it through
            // paDetails, not from the managed struct.
            Marshal.StructureToPtr(mcdu, mcd.paDetails, false);

            int rc = mixerSetControlDetails(hmixer, ref mcd, MIXER_SETCONTROLDETAILSF_VALUE);
            Marshal.FreeCoTaskMem(mcd.paDetails);
            if (MMSYSERR_NOERROR == rc)
            {
                bRc = true;
            }
            else
            {
                bRc = false;
            }
            return bRc;
        }

        /// <summary>
        /// Returns the raw control value, or -1 if the speaker line lookup failed. The result of
        /// mixerOpen is not checked.
        /// </summary>
        private static int GetVolume()
        {
            IntPtr hMixer;
            int vCurrentVol;
            MIXERCONTROL mxc = new MIXERCONTROL();
            // Actually, getting and setting master volume need not the line id.
            // Play with dwComponentType parameter if you are interested in it.
            mixerOpen(out hMixer, 0, IntPtr.Zero, IntPtr.Zero, 0);
            GetVolumeControl(hMixer, MIXERLINE_COMPONENTTYPE_DST_SPEAKERS, MIXERCONTROL_CONTROLTYPE_VOLUME, out mxc, out vCurrentVol);
            mixerClose(hMixer);
            return vCurrentVol;
        }

        /// <summary>
        /// The volume as a fraction of 0xFFFF. For example, 0.5 sets (int)(0.5 * 65535) = 32767,
        /// and a raw reading of 65535 gives 1.0. Values outside the control's range are clamped
        /// when set.
        /// </summary>
        public static float Master
        {
            get { return GetVolume() / (float)0xFFFF; }
            set { SetVolume((int)(value * 0xFFFF)); }
        }

        private static void SetVolume(int volume)
        {
            IntPtr hMixer;
            MIXERCONTROL mxc = new MIXERCONTROL();
            // Actually, getting and setting master volume need not the line id.
            // Play with dwComponentType parameter if you are interested in it.
            mixerOpen(out hMixer, 0, IntPtr.Zero, IntPtr.Zero, 0);
            int vCurrentVol;
            // Without the control there is nothing to set, and its zeroed range would clamp to 0.
            if (!GetVolumeControl(hMixer, MIXERLINE_COMPONENTTYPE_DST_SPEAKERS, MIXERCONTROL_CONTROLTYPE_VOLUME, out mxc, out vCurrentVol))
            {
                mixerClose(hMixer);
                throw (new Exception("Cannot Set Volume"));
            }
            // Clamping here keeps the later read-back comparison meaningful. An out-of-range
            // request would otherwise never match the stored value.
            if (volume > mxc.lMaximum)
                volume = mxc.lMaximum;
            if (volume < mxc.lMinimum)
                volume = mxc.lMinimum;
            SetVolumeControl(hMixer, mxc, volume);
            // Reads the control back to confirm the write; a mismatch throws once the mixer is closed.
            GetVolumeControl(hMixer, MIXERLINE_COMPONENTTYPE_DST_SPEAKERS, MIXERCONTROL_CONTROLTYPE_VOLUME, out mxc, out vCurrentVol);
            mixerClose(hMixer);
            if (volume != vCurrentVol)
                throw (new Exception("Cannot Set Volume"));
        }
    }
}
