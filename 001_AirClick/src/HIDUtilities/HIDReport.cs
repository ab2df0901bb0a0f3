using System;

namespace HIDUtilities
{
    /// <summary>
    /// One input report from the device and the time it arrived.
    /// A report without bytes means the device is gone.
    /// </summary>
    internal class HIDReport
    {
        private byte[] myReport;
        private DateTime myArrival;

        public HIDReport(byte[] report)
        {
            myReport = report;
            myArrival = DateTime.Now;
        }

        /// <summary>The report's bytes, null when the device was disconnected.</summary>
        public byte[] ReportArray
        {
            get { return myReport; }
        }

        public byte getByte(int index)
        {
            return myReport[index];
        }

        /// <summary>Milliseconds from the other report's arrival to this one's.</summary>
        public double msAfter(HIDReport other)
        {
            return (myArrival - other.myArrival).TotalMilliseconds;
        }
    }
}
