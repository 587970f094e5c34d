/*
 * Prints queued files on named printers, with one background worker per printer. The worker takes
 * each file from its printer's queue, sets the printer's default page size from the file's format,
 * and starts the shell's "printto" verb on the file. It then blocks on a ManualResetEvent while a
 * second thread watches the print queue for a job whose name matches the file and follows that
 * job's status. The watcher sets the event in its finally block, so each exit path releases the
 * worker. The worker then kills the launched process and goes on to the next file.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Printing;
using System.Linq;

using CaldaRex;

namespace ObviMex
{
  class cPrintQueue
  {
    /// <summary>
    /// Seconds to wait for the file's job to appear in the queue before giving up on it.
    /// </summary>
    private const int TMOQUEUE = 30;

    /// <summary>
    /// Each entry owns its own file queue, worker thread and event.
    /// </summary>
    public List<cPrintQueuePrinter> Printers;

    public cPrintQueue()
    {
      this.Printers = new List<cPrintQueuePrinter>();
    }

    public class cPrintQueuePrinter
    {
      public string PrinterName;
      /// <summary>
      /// Only the worker thread dequeues from this queue; when it is empty, the worker checks it
      /// again every 100 ms.
      /// </summary>
      public Queue<cFile> Files;
      public cThread PrinterThread;
      /// <summary>
      /// The watcher overwrites this on each file with a fresh lookup, so it holds null when the
      /// last lookup failed.
      /// </summary>
      public PrintQueue PrintQueue;

      public cPrintQueuePrinter()
      {
        this.Files = new Queue<cFile>();
        this.PrinterThread = new cThread();
      }

      /// <summary>
      /// A name with a backslash is read as a server path, e.g. "\\srv\Plotter": the Uri host "srv"
      /// gives the server "\\srv", and the last split part "Plotter" becomes the queue name. The
      /// first queue whose Name matches exactly is returned, otherwise null.
      /// </summary>
      public static PrintQueue FindPrintQueue(string printerName)
      {
        PrintServer printServer = null;
        string[] queueAndServer = printerName.Split('\\');
        if (queueAndServer.Length > 1)
        {
          Uri pathUri = new Uri(printerName);
          printServer = new PrintServer(@"\\" + pathUri.Host);
          printerName = queueAndServer[queueAndServer.Length - 1];
        }
        else
        {
          // A local printer's name is no server path: its queue is on the local print server.
          printServer = new PrintServer();
        }

        // Any exception while listing queues is swallowed, so a failure gives null just like a
        // printer that is not found.
        try
        {
          PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues();
          var printQueues = from printer in printQueuesOnLocalServer
                        where printer.Name == printerName
                        select printer;
          foreach (PrintQueue printQueue in printQueues)
          {
            return printQueue;
          }
        }
        catch (Exception)
        { }
        return null;
      }
    }

    public class cThread
    {
      public Thread Thread;
      public ManualResetEvent Event;
      private List<object[]> unwantedLists;

      public cThread()
      {
        // The thread is created but not started here; it needs the cPrintQueuePrinter as its start
        // parameter.
        this.Thread = new Thread(new ParameterizedThreadStart(this.workingThread));
        this.Thread.IsBackground = true;
        // The event starts unsignalled; the worker resets it before each file and waits on it, and
        // the watcher sets it.
        this.Event = new ManualResetEvent(false);
      }

      /// <summary>
      /// Runs for the life of the process; the loop has no exit.
      /// </summary>
      private void workingThread(object parameters)
      {
        cPrintQueuePrinter printer = (cPrintQueuePrinter)parameters;

        while (true)
        {
          while (printer.Files.Count > 0)
          {
            cFile file = printer.Files.Dequeue();
            Log.Write(Log.enmMessageType.Trace, String.Format("{0} {1} {2} start", printer.PrinterThread.Thread.ManagedThreadId, printer.PrinterName, file.Name));
            // The result is ignored; a size that cannot be set leaves the queue's ticket as it was
            // and printing still goes ahead.
            this.SetPrinter(printer.PrinterName, file.Format);

            Process prc = new Process();
            prc.StartInfo.FileName = file.Name;
            // With "printto", the shell asks the application tied to the file type to print it to
            // the printer given in quotes as the argument.
            prc.StartInfo.Verb = "printto";
            prc.StartInfo.Arguments = "\"" + printer.PrinterName + "\"";
            try
            {
              prc.Start();
            }
            catch (Exception ex)
            {
              // No application takes the file with this verb: the file is left and the worker goes
              // on with the next one.
              Log.Write(Log.enmMessageType.Error, String.Format("{0} {1} {2}", printer.PrinterName, file.Name, ex.Message));
              prc.Dispose();
              continue;
            }

            // Reset comes before the watcher starts, so a watcher that ends first still leaves
            // its signal for WaitOne.
            printer.PrinterThread.Event.Reset();
            Thread waitingForPrintThread = new Thread(this.PrubehTisku);
            waitingForPrintThread.IsBackground = true;
            // PrubehTisku reads these by index in this order: file, printer, worker thread id,
            // watcher thread id.
            waitingForPrintThread.Start(new object[] { file, printer, printer.PrinterThread.Thread.ManagedThreadId, waitingForPrintThread.ManagedThreadId });
            printer.PrinterThread.Event.WaitOne();

            try
            {
              // The application is ended once watching is over, whether or not it has finished;
              // Kill on a process that already exited throws, and that is ignored.
              prc.Kill();
            }
            catch (Exception) { }
            prc.Dispose();

            Log.Write(Log.enmMessageType.Trace, String.Format("{0} {1} {2} end", printer.PrinterThread.Thread.ManagedThreadId, printer.PrinterName, file.Name));
          }
          Thread.Sleep(100);
        }
      
      }

      /// <summary>
      /// Looks the queue up again on each file and polls it until the job appears, then follows
      /// that job's status until it reaches an end or a stuck state.
      /// </summary>
      private void PrubehTisku(object parameters)
      {
        object[] inParameters = (object[])parameters;
        cFile file = (cFile)inParameters[0];
        cPrintQueuePrinter printer = (cPrintQueuePrinter)inParameters[1];
        Int32 workingThreadId = (Int32)inParameters[2];
        Int32 responseThreadId = (Int32)inParameters[3];

        try
        {
          printer.PrintQueue = cPrintQueuePrinter.FindPrintQueue(printer.PrinterName);
          if (printer.PrintQueue == null)
          {
            file.BoxStatus = enmBoxStatus.NoPrintQueue;
            throw new Exception(String.Format(Program.LocString("tNoPrintQueueFound")));
          }
          DateTime startTime = DateTime.Now;
          while (true)
          {
            printer.PrintQueue.Refresh();
            // A job matches when the file name contains its name with the known prefix stripped,
            // e.g. job "Microsoft Word - a.doc" becomes "a.doc", which matches file
            // "C:\out\a.doc".
            if (printer.PrintQueue.NumberOfJobs == 0 || !printer.PrintQueue.GetPrintJobInfoCollection().Any(job => file.Name.Contains(this.JumpOverText(job.Name))))
            {
              // A queue without this file's job, empty or holding other jobs, is polled without
              // delay until TMOQUEUE seconds pass; the event is still set through finally.
              if (DateTime.Now.Subtract(startTime).TotalSeconds > TMOQUEUE)
              {
                Log.Write(Log.enmMessageType.Warning, String.Format("{0}/{1} {2} {3}", workingThreadId, responseThreadId, Program.LocString("tNoJobInQueue"), printer.PrintQueue.Name));
                return;
              }
            }
            else
            {
              PrintJobInfoCollection jobs = printer.PrintQueue.GetPrintJobInfoCollection();
              var jobRequired = from job in jobs
                                where file.Name.Contains(this.JumpOverText(job.Name))
                                select job;

              // Two jobs that match the same file cannot be told apart, so the file is marked
              // MoreJobs and watching ends through the catch.
              if (jobRequired.Count() > 1)
              {
                file.BoxStatus = enmBoxStatus.MoreJobs;
                throw new Exception(String.Format(Program.LocString("tJobNameDuplicity")));
              }

              foreach (PrintSystemJobInfo job in jobRequired)
              {
                PrintJobStatus lastStatus = job.JobStatus;

                file.PrintStatus = job.JobStatus;
                frmPrintingTask.FireUpdateTable();

                Log.Write(Log.enmMessageType.Trace, String.Format("{0}/{1} {2}", workingThreadId, responseThreadId, job.JobStatus));
                // The job is refreshed with no delay between checks; only status changes are
                // logged and shown.
                while (true)
                {
                  job.Refresh();
                  if (job.JobStatus != lastStatus)
                  {
                    file.PrintStatus = job.JobStatus;
                    frmPrintingTask.FireUpdateTable();

                    Log.Write(Log.enmMessageType.Trace, String.Format("{0}/{1} {2}", workingThreadId, responseThreadId, job.JobStatus));
                    lastStatus = job.JobStatus;
                  }
                  // Blocked, failed and intervention states also count as Done, so a stuck job
                  // does not hold the worker forever.
                  if (job.IsCompleted || job.IsPrinted || job.IsDeleted || job.IsInError || job.IsBlocked || job.IsUserInterventionRequired)
                  {
                    file.BoxStatus = enmBoxStatus.Done;
                    return;
                  }
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Failures here are logged only; the file's status stays whatever was set before the
          // throw.
          Log.Write(Log.enmMessageType.Error, String.Format("{0}/{1}\r\n{2}\r\n{3}", workingThreadId, responseThreadId, ex.StackTrace, ex.Message));
        }
        finally
        {
          // This runs on every exit, including the timeout return and Done, so the waiting worker
          // is always released.
          frmPrintingTask.FireUpdateTable();
          printer.PrinterThread.Event.Set();
        }
      }

      /// <summary>
      /// Removes a prefix only where its first occurrence sits at the listed index: "Microsoft Word
      /// - a.doc" gives "a.doc", while "x Microsoft Word - a" stays unchanged.
      /// </summary>
      private string JumpOverText(string text)
      {
        if (this.unwantedLists == null)
        {
          // The list is built once on first use and reused for later job names.
          this.unwantedLists = new List<object[]>();
          this.unwantedLists.Add(new object[] { "Microsoft Word - ", 0 });
        }

        foreach (object[] unwantedList in this.unwantedLists)
        {
          if (text.Contains(unwantedList[0].ToString()) &&
            text.IndexOf(unwantedList[0].ToString())==(int)unwantedList[1])
          {
            return text.Remove((int)unwantedList[1], unwantedList[0].ToString().Length);
          }
        }
        return text;
      }

      /// <summary>
      /// Sets the queue's default page size to the ISO size for the format and returns true only
      /// when the change was committed.
      /// </summary>
      private bool SetPrinter(string printer, enmFormat Format)
      {
        PageMediaSizeName pms = PageMediaSizeName.ISOA4;
        switch (Format)
        {
          case enmFormat.A0:
            pms = PageMediaSizeName.ISOA0;
            break;
          case enmFormat.A1:
            pms = PageMediaSizeName.ISOA1;
            break;
          case enmFormat.A2:
            pms = PageMediaSizeName.ISOA2;
            break;
          case enmFormat.A3:
            pms = PageMediaSizeName.ISOA3;
            break;
          case enmFormat.A4:
            pms = PageMediaSizeName.ISOA4;
            break;
          case enmFormat.A5:
            pms = PageMediaSizeName.ISOA5;
            break;
          case enmFormat.XY:
            // XY keeps the A4 default set above, as does any format not listed here.
            break;
        }

        PrintQueue queue = cPrintQueuePrinter.FindPrintQueue(printer);
        if (queue == null) return false;

        PrintCapabilities capabilities = queue.GetPrintCapabilities();
        // A queue that reports no page sizes is logged and left unchanged.
        if (capabilities.PageMediaSizeCapability.Count > 0)
        {
          PrintTicket ticket = new PrintTicket();
          ticket.PageMediaSize = new PageMediaSize(pms);

          ValidationResult result = queue.MergeAndValidatePrintTicket(queue.UserPrintTicket, ticket);
          // Validation can replace a size the printer does not support, so the ticket is committed
          // only if the requested size survived the merge.
          if (result.ValidatedPrintTicket.PageMediaSize.PageMediaSizeName == ticket.PageMediaSize.PageMediaSizeName)
          {
            queue.UserPrintTicket = result.ValidatedPrintTicket;
            queue.Commit();

            Log.Write(Log.enmMessageType.Trace, String.Format("{0} {1} {2} {3}", Program.LocString("tFormat"), Format, Program.LocString("tSetTo"), queue.FullName), Log.enmLevel.Development);
            return true;
          }
          else
          {
            Log.Write(Log.enmMessageType.Error, String.Format("{0} {1} {2} {3}", Program.LocString("tFormat"), Format, Program.LocString("tCannotSetTo"), queue.FullName), Log.enmLevel.Development);
          }
        }
        else
        {
          Log.Write(Log.enmMessageType.Error, String.Format("{0} {1} {2} {3}", Program.LocString("tFormatChange"), Format, Program.LocString("tForQueue"), printer), Log.enmLevel.Development);
        }
        return false;
      }
    }
  }
}
