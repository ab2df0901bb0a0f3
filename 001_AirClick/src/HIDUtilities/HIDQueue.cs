/*
 * Buffers reports from a HID device in a locked queue and signals a consumer through
 * ReportsToProcess. Setting Device hooks OnDataReceived to the device's DataReceived event, and
 * EnqueueReports starts the first Read. Each received buffer is wrapped in a HIDReport and queued,
 * and the next Read is started. The consumer Dequeues until it gets null and then calls
 * DoneProcessing, because the event is not raised again while ProcessingReports is set.
 */
using System.Collections.Generic;
using System.Collections;

namespace HIDUtilities {
  internal class HIDQueue {
    public delegate void HIDQueueEventHandler();
    public event HIDQueueEventHandler ReportsToProcess;

    private Queue ReportsQ = new Queue();
    private HID myDevice;
    /// <summary>
    /// This is true from raising ReportsToProcess until DoneProcessing finds the queue empty. While
    /// it is set, Enqueue only queues.
    /// </summary>
    private bool ProcessingReports = false;

    public HIDQueue() { }

    public HIDQueue(string PNPtoFind) {
      Device = new HID(PNPtoFind);
    }

    public HIDQueue(string VendorID, string ProductID) {
      Device = new HID(VendorID, ProductID);
    }

    public HIDQueue(HID HIDtoQueue) {
      Device = HIDtoQueue;
    }

    public int Length {
      get {
        lock (ReportsQ) {
          return ReportsQ.Count;
        }
      }
    }

    public HID Device {
      get { return myDevice; }
      // Each assignment adds another handler, and the handler on a previous device stays attached.
      set {
        myDevice = value;
        myDevice.DataReceived += new HID.DataReceivedHandler(OnDataReceived);
      }
    }

    public void DoneProcessing() {
      lock (ReportsQ) {
        // A report queued after the handler's last Dequeue raises the event again.
        ProcessingReports = ReportsQ.Count > 0 && ReportsToProcess != null;
        if (ProcessingReports) ReportsToProcess();
      }
    }
    private void Enqueue(HIDReport aReport) {
      lock (ReportsQ) {
        ReportsQ.Enqueue(aReport);
        if (!ProcessingReports && ReportsToProcess != null) {
          ProcessingReports = true;
          // The handler runs while the lock is held, on the thread that raised DataReceived.
          ReportsToProcess();
          return;
        }
      }
    }
    public HIDReport Dequeue() {
      lock (ReportsQ) {
        if (ReportsQ.Count > 0)
          return (HIDReport)ReportsQ.Dequeue();
        else
          return null;
      }
    }
    /// <summary>
    /// A null buffer is still queued as a report, but no next Read is started, so reading stops.
    /// </summary>
    private void OnDataReceived(byte[] data) {
      Enqueue(new HIDReport(data));
      if (data != null)
        Device.Read();
    }

    public void EnqueueReports() {
      Device.Read();
    }
  }
}
