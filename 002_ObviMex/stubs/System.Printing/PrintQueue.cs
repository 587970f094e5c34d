// Stand-in for the Windows print spooler (WPF's System.Printing), which Mono lacks.
// Its queues are this machine's installed printers (PrinterSettings.InstalledPrinters, the ones the
// print dialog shows); it accepts a ticket's paper size as it is and sees no jobs.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;

namespace System.Printing
{
    /// <summary>
    /// Each value is one bit, so a status can combine several; PrintSystemJobInfo tests them with a
    /// mask.
    /// </summary>
    [Flags]
    public enum PrintJobStatus
    {
        None = 0,
        Paused = 1,
        Error = 2,
        Spooling = 8,
        Printing = 16,
        Offline = 32,
        PaperOut = 64,
        Printed = 128,
        Deleted = 256,
        Blocked = 512,
        UserIntervention = 1024,
        Completed = 4096
    }

    /// <summary>
    /// Ordinals 0 to 5 match enmFormat A0 to A5, so an enmFormat value maps to a size with the same
    /// number.
    /// </summary>
    public enum PageMediaSizeName { ISOA0, ISOA1, ISOA2, ISOA3, ISOA4, ISOA5 }

    public class PageMediaSize
    {
        public PageMediaSize(PageMediaSizeName name) { PageMediaSizeName = name; }
        /// <summary>
        /// Nullable to match the real API, but in this class the constructor always sets it.
        /// </summary>
        public PageMediaSizeName? PageMediaSizeName { get; private set; }
    }

    public class PrintTicket
    {
        public PageMediaSize PageMediaSize { get; set; }
    }

    public class ValidationResult
    {
        public PrintTicket ValidatedPrintTicket { get; internal set; }
    }

    public class PrintCapabilities
    {
        public ReadOnlyCollection<PageMediaSize> PageMediaSizeCapability { get; internal set; }
    }

    public class PrintSystemJobInfo
    {
        public string Name { get; internal set; }
        public PrintJobStatus JobStatus { get; internal set; }
        /// <summary>
        /// Does nothing, so a job's status never changes after it is created.
        /// </summary>
        public void Refresh() { }
        /// <summary>
        /// Has needs all of the flag's bits; for example, JobStatus Printing|Completed (4112) &amp;
        /// 4096 is 4096, so IsCompleted is true.
        /// </summary>
        public bool IsCompleted { get { return Has(PrintJobStatus.Completed); } }
        public bool IsPrinted { get { return Has(PrintJobStatus.Printed); } }
        public bool IsDeleted { get { return Has(PrintJobStatus.Deleted); } }
        public bool IsInError { get { return Has(PrintJobStatus.Error); } }
        public bool IsBlocked { get { return Has(PrintJobStatus.Blocked); } }
        public bool IsUserInterventionRequired { get { return Has(PrintJobStatus.UserIntervention); } }
        private bool Has(PrintJobStatus flag) { return (JobStatus & flag) == flag; }
    }

    public class PrintJobInfoCollection : IEnumerable<PrintSystemJobInfo>
    {
        /// <summary>
        /// Never filled, so every enumeration yields no jobs.
        /// </summary>
        private readonly List<PrintSystemJobInfo> mJobs = new List<PrintSystemJobInfo>();
        public IEnumerator<PrintSystemJobInfo> GetEnumerator() { return mJobs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PrintQueue
    {
        internal PrintQueue(string name)
        {
            Name = name;
            // Every queue starts with a user ticket for ISOA4.
            UserPrintTicket = new PrintTicket { PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4) };
        }

        public string Name { get; private set; }
        public string FullName { get { return Name; } }
        /// <summary>
        /// Copies the always-empty job collection, so this is always 0.
        /// </summary>
        public int NumberOfJobs { get { return new List<PrintSystemJobInfo>(GetPrintJobInfoCollection()).Count; } }
        public PrintTicket UserPrintTicket { get; set; }

        public void Refresh() { }
        /// <summary>
        /// Stores nothing; a ticket assigned to UserPrintTicket lives only on this instance.
        /// </summary>
        public void Commit() { }
        public PrintJobInfoCollection GetPrintJobInfoCollection() { return new PrintJobInfoCollection(); }

        public PrintCapabilities GetPrintCapabilities()
        {
            // Gives all six sizes, A0 to A5, for every printer, whatever the device supports.
            List<PageMediaSize> sizes = new List<PageMediaSize>();
            foreach (PageMediaSizeName name in Enum.GetValues(typeof(PageMediaSizeName)))
                sizes.Add(new PageMediaSize(name));
            return new PrintCapabilities { PageMediaSizeCapability = sizes.AsReadOnly() };
        }

        public ValidationResult MergeAndValidatePrintTicket(PrintTicket basePrintTicket, PrintTicket deltaPrintTicket)
        {
            // The delta size wins when it is not null, otherwise the base size is used. For
            // example, base ISOA4 and delta ISOA3 give ISOA3, and base ISOA4 with a null delta
            // gives ISOA4. No size is ever rejected.
            PrintTicket merged = new PrintTicket { PageMediaSize = deltaPrintTicket.PageMediaSize ?? basePrintTicket.PageMediaSize };
            return new ValidationResult { ValidatedPrintTicket = merged };
        }
    }

    public class PrintQueueCollection : IEnumerable<PrintQueue>
    {
        private readonly List<PrintQueue> mQueues = new List<PrintQueue>();

        internal PrintQueueCollection()
        {
            // One queue per installed printer name, in the order given by InstalledPrinters; with
            // no printers the collection is empty.
            foreach (string printer in PrinterSettings.InstalledPrinters)
                mQueues.Add(new PrintQueue(printer));
        }

        public IEnumerator<PrintQueue> GetEnumerator() { return mQueues.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PrintServer
    {
        public PrintServer() { }
        /// <summary>
        /// The path is ignored, so every server sees the local installed printers.
        /// </summary>
        public PrintServer(string path) { }
        /// <summary>
        /// Each call builds new queue objects, so tickets set on queues from an earlier call are
        /// not carried over.
        /// </summary>
        public PrintQueueCollection GetPrintQueues() { return new PrintQueueCollection(); }
    }
}
