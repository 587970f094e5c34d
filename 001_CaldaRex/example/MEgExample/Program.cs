using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using CaldaRex;

namespace MEgExample
{
    /// <summary>
    /// A MEg202 concentrator on 127.0.0.1 through the IEC 104 library, then a MEg201 unit on
    /// 127.0.0.1 and the port given on the command line.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Set before any channel starts, so log output carries this name.
            Log.ServiceName = "MEgExample";

            cMEg202.cKanal kanal = new cMEg202.cKanal(IPAddress.Parse("127.0.0.1"), 2404, false);
            cMEg202.Init(new List<cMEg202.cKanal> { kanal });
            DateTime start = DateTime.Now;
            while (!kanal.IsConfigFilled && DateTime.Now.Subtract(start).TotalSeconds < 10)
                Thread.Sleep(100);
            if (!kanal.IsConfigFilled)
            {
                Console.WriteLine("MEg202: channel not configured");
                return 1;
            }
            Console.WriteLine("MEg202 address 104: {0}", kanal.Adresa104);
            foreach (cMEg202.cPristroj pristroj in kanal.Pristroje)
                foreach (cMEg202.cBlok blok in pristroj.Bloky)
                    Console.WriteLine("{0}: serial {1}, offset 0x{2:X6}", pristroj.Nazev, blok.VyrCislo, blok.Offset202);

            // Needs at least one device with at least one block.
            int serial = kanal.Pristroje[0].Bloky[0].VyrCislo;
            byte[] reply = cMEg202.SendDevCommand((Int16)MEgA_Comm.MEgCmd.rEXT, serial, new byte[] { 1, 5 });
            Console.WriteLine("MEg202 reply from {0}: {1}", serial, reply == null ? "none" : BitConverter.ToString(reply));
            // Releases the MEg202 channel before the MEg201 part runs.
            cMEg202.Dispose();

            // The port must be given as the first command-line argument.
            cMEg201 meg201 = new cMEg201(new cMEg201.cKanal(IPAddress.Loopback, int.Parse(args[0])));
            byte[] answer = meg201.Send(Encoding.ASCII.GetBytes("MEg201?"));
            Console.WriteLine("MEg201 reply: {0}", answer == null ? "none" : Encoding.ASCII.GetString(answer));
            return 0;
        }
    }
}
