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
      // The loop runs under the lock too, so a second call neither swaps the list nor starts
      // the same worker while this one is iterating.
      lock (this.zamek)
      {
        this.data = data;
        foreach (cPrintQueue.cPrintQueuePrinter Printer in this.data.Printers)
        {
          // A started thread never ends, so each printer's worker is started at most once.
          if (!Printer.PrinterThread.Thread.IsAlive)
          {
            Printer.PrinterThread.Thread.Start(Printer);
          }
        }
      }
    }
  }
}
