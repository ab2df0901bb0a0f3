/*
 * Wraps one USB HID device that it finds by a vendor/product substring of its device path.
 * Construction turns that string into a path with Find, then Open gets a handle, reads the
 * device's attributes and report capabilities, and wraps the handle in a read-only FileStream.
 * Read starts one asynchronous read of a single input report. Its completion callback, bytesRead,
 * raises DataReceived with the report bytes. After an IOException it raises DataReceived with null
 * instead and tears the connection down. Disconnect clears the attributes and releases the stream
 * and the ManagedUSB object, and Dispose only calls Disconnect.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace HIDUtilities
{
    /// <summary>
    /// Represents an HID device.
    /// </summary>
    class HID : IDisposable
    {
        #region Variables
        /// <summary>A Device's pnp id.</summary>
        private string myPNPID;
        /// <summary>This device's vendor ID.</summary>
        private string myVendorID;
        /// <summary>This device's product ID.</summary>
        private string myProductID;
        /// <summary>This device's version number.</summary>
        private string myVersionNumber;
        /// <summary>Device Status.</summary>
        private bool myDeviceAttached;

        /// <summary>Reporting Stream.</summary>
        private FileStream myUSBStream;
        /// <summary>Our USB object.</summary>
        private ManagedUSB myUSB;
        #endregion

        #region Events
        public event DataReceivedHandler DataReceived;
        public delegate void DataReceivedHandler(byte[] report);
        #endregion

        #region Accessors
        public string PNPID
        {
            get { return myPNPID; }
            set
            {
                // Close the current stream and device before switching to the new id. A read still
                // pending on the old stream ends in bytesRead's general catch and raises no event.
                Dispose();
                myUSB = new ManagedUSB();
                myPNPID = value;
                Open(Find(value));
            }
        }
        public bool DeviceAttached
        {
            get { return myDeviceAttached; }
        }
        public string VendorID
        {
            get { return myVendorID; }
        }
        public string ProductID
        {
            get { return myProductID; }
        }
        public string VersionNumber
        {
            get { return myVersionNumber; }
        }
        public int ByteLength
        {
            get
            {
                // When no device is attached this is 0, so Read allocates an empty buffer and
                // starts no read.
                if (myDeviceAttached) return myUSB.myHIDP_CAPS.InputReportByteLength;
                else return 0;
            }
        }
        #endregion

        #region Constructors
        public HID(string PNPID)
        {
            myPNPID = PNPID;
            Open(Find(PNPID));
        }
        /// <summary>
        /// For example, ("77D", "1016") becomes "vid_077d&amp;pid_1016" before the device is
        /// searched for.
        /// </summary>
        public HID(string VIDtoFind, string PIDtoFind) : this(getPNP(VIDtoFind, PIDtoFind)) { }
        #endregion

        #region Class Functions

        /// <summary>Finds a device with a given PNP ID, returns its path if found.</summary>
        public static string Find(string PNPID)
        {
            ManagedUSB theUSB = new ManagedUSB();

            theUSB.MU_HidGuid();
            theUSB.MU_SetupDiGetClassDevs();

            bool MoreToEnumerate = true;
            int DevIndex = 0;

            int Required = 0;
            int requiredCopy = 0;

            string devicepath = null;


            // Each pass asks for the interface at DevIndex. The first detail call gets the
            // required size, and the second fills DevicePathName. If enumeration runs out without
            // a match, devicepath stays null, and Open treats null as not attached.
            while (MoreToEnumerate == true)
            {
                MoreToEnumerate = theUSB.MU_SetupDiEnumDeviceInterfaces(DevIndex);
                theUSB.MU_SetupDiGetDeviceInterfaceDetail(ref Required, 0);

                requiredCopy = Required;
                theUSB.MU_SetupDiGetDeviceInterfaceDetailx(ref Required, requiredCopy);

                // The id is matched as a case-sensitive substring of the path, so getPNP
                // lowercases what it builds.
                if (theUSB.DevicePathName.IndexOf(PNPID) > 0)
                {
                    devicepath = theUSB.DevicePathName;
                    MoreToEnumerate = false;
                }
                else
                {
                    DevIndex++;
                }
            }

            theUSB.Dispose();
            return devicepath;
        }
        /// <summary>Finds a device with a given vendor ID and product ID, returns its path if found.</summary>
        public static string Find(string VendorID, string ProductID)
        {
            return Find(getPNP(VendorID, ProductID));
        }

        /// <summary>Finds the device [with its PNP ID] that has been set to this object.</summary>
        public string Find()
        {
            return Find(myPNPID);
        }
        /// <summary>Opens a device with the device's path.  Returns success or failure.</summary>
        public bool Open(string DevicePath)
        {
            // Release any earlier ManagedUSB first. On any failure below, the new one is disposed
            // too, leaving myUSB null and DeviceAttached false.
            if (myUSB != null) myUSB.Dispose();
            if (DevicePath != null)
            {
                myUSB = new ManagedUSB();
                bool myDevice = myUSB.MU_CreateFile(DevicePath);

                if (myDevice && myUSB.MU_HidD_GetAttributes(myUSB.HidHandle))
                {
                    if (myUSB.MU_HidD_GetPreparsedData(myUSB.HidHandle, ref myUSB.PtrToPreparsedData))
                    {
                        myUSB.MU_HidP_GetCaps(myUSB.PtrToPreparsedData);
                        myDeviceAttached = true;
                        // These are lowercase hex with no padding, so a vendor id of 0x77D is
                        // stored as "77d".
                        myVendorID = myUSB.myHIDD_ATTRIBUTES.VendorID.ToString("x");
                        myProductID = myUSB.myHIDD_ATTRIBUTES.ProductID.ToString("x");
                        myVersionNumber = myUSB.myHIDD_ATTRIBUTES.VersionNumber.ToString("x");

                        // With ownsHandle set to false, closing this stream does not close the HID
                        // handle itself. The buffer size is one input report.
                        myUSBStream = new FileStream(new SafeFileHandle((IntPtr)myUSB.HidHandle, false),
                            FileAccess.Read, ByteLength, false);

                        return myDeviceAttached;
                    }
                }
                myUSB.Dispose();
                myUSB = null;
            }
            myDeviceAttached = false;
            return myDeviceAttached;
        }

        /// <summary>Dispose of the current device.</summary>
        private void Disconnect()
        {
            myVendorID = null;
            myProductID = null;
            myVersionNumber = null;
            if (myUSBStream != null)
            {
                myUSBStream.Close();
                myUSBStream = null;
            }
            myDeviceAttached = false;
            if (myUSB != null) myUSB.Dispose();
            myUSB = null;
        }
        /// <summary>
        /// These HID objects have to be disposed of
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }
        #endregion

        #region Static Functions
        public static string getPNP(string VendorID, string ProductID)
        {
            // Pad each id to four hex digits, so "77D" becomes "077D" and then "vid_077d".
            VendorID = VendorID.PadLeft(4, '0');
            ProductID = ProductID.PadLeft(4, '0');

            //hid\vid_0a81&pid_0008
            return "vid_" + VendorID.ToLower() + @"&pid_" + ProductID.ToLower();
        }

        #endregion

        #region Reporting
        /// <summary>Reports an input report.</summary>
        public void Read()
        {
            Byte[] InputReport = new byte[ByteLength];

            // Only one read is started per call, and bytesRead does not start another. To keep
            // receiving, the caller must call Read again after each DataReceived.
            if (myDeviceAttached)
                myUSBStream.BeginRead(InputReport, 0, ByteLength, new AsyncCallback(bytesRead), InputReport);
        }

        private void bytesRead(IAsyncResult ReadResult)
        {
            Byte[] InputReport = (Byte[])(ReadResult.AsyncState);
            // The count of bytes read is ignored, and the whole buffer is delivered as the report.
            try { myUSBStream.EndRead(ReadResult); }
            catch (IOException)
            {
                // An IOException is taken to mean the device went away. Subscribers receive null,
                // and ACMainForm treats a null report as a disconnect.
                Disconnect();
                InputReport = null;
            }
            catch (Exception)
            {
                // The stream was closed (Dispose, or a new PNPID) while this read was pending.
                return;
            }
            // This runs in the read's completion callback rather than on the UI thread. That is
            // why ACMainForm marshals report handling through BeginInvoke.
            if (DataReceived != null) DataReceived(InputReport);
        }
        #endregion
    }
}
