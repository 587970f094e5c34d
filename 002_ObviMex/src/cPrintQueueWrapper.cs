using System.Threading;

using CaldaRex;

namespace ObviMex
{
  class cPrintQueueWrapper
  {
    private cPrintQueue data;

    private object zamek = new object();

    public void WorkIt(cPrintQueue data)
    {
      lock (this.zamek)
      {
        this.data = data;
      }
      // The loop reads this.data outside the lock, so a second call can swap the list while this
      // one is still iterating.
      foreach (cPrintQueue.cPrintQueuePrinter Printer in this.data.Printers)
      {
        // A started thread never ends, so each printer's worker is started at most once.
        if (!Printer.PrinterThread.Thread.IsAlive)
        {
          Printer.PrinterThread.Thread.Start(Printer);
        }
      }
      return;
    }
  }
}
