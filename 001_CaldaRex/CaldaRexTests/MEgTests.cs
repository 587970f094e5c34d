using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CaldaRex;
using Xunit;

namespace CaldaRexTests
{
    public class MEgTests
    {
        public MEgTests()
        {
            Log.ServiceName = "CaldaRexTests";
        }

        [Fact]
        public void MEg202ChannelIsConfiguredAndAnswersBySerialNumber()
        {
            cMEg202.cKanal kanal = new cMEg202.cKanal(IPAddress.Loopback, 2404, false);
            cMEg202.Init(new List<cMEg202.cKanal> { kanal });
            try
            {
                DateTime start = DateTime.Now;
                while (!kanal.IsConfigFilled && DateTime.Now.Subtract(start).TotalSeconds < 10)
                    Thread.Sleep(50);
                Assert.True(kanal.IsConfigFilled);
                Assert.Equal(1202, kanal.Adresa104);
                // the unit's IZP is read but not listed
                Assert.Equal(new[] { "2002:73744", "3003:131072", "4004:196608" },
                    kanal.Pristroje.SelectMany(p => p.Bloky).Select(b => b.VyrCislo + ":" + b.Offset202));

                byte[] reply = cMEg202.SendDevCommand((Int16)MEgA_Comm.MEgCmd.rEXT, 3003, new byte[] { 2, 5 });
                Assert.Equal(new byte[] { 2, 5, 0x00, 0x00, 0x02 }, reply);
                Assert.Null(cMEg202.SendDevCommand((Int16)MEgA_Comm.MEgCmd.rEXT, 9999, new byte[] { 2, 5 }));
                Assert.Null(cMEg202.SendDevCommand(0x7F, 3003, new byte[] { 2, 5 }));
            }
            finally
            {
                cMEg202.Dispose();
            }
        }

        [Fact]
        public void MEg201SendJoinsAReplyInTwoPieces()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread unit = new Thread(() =>
            {
                using (Socket client = listener.AcceptSocket())
                {
                    client.NoDelay = true;
                    byte[] request = new byte[16];
                    client.Receive(request);
                    client.Send(new byte[] { 1, 2, 3 });
                    Thread.Sleep(60);
                    client.Send(new byte[] { 4, 5 });
                    Thread.Sleep(200);
                }
            });
            unit.Start();
            try
            {
                cMEg201 meg201 = new cMEg201(new cMEg201.cKanal(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, meg201.Send(new byte[] { 0x20 }));
            }
            finally
            {
                unit.Join();
                listener.Stop();
            }
        }

        [Fact]
        public void MEg201SendWithNobodyListeningGivesNull()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            cMEg201 meg201 = new cMEg201(new cMEg201.cKanal(IPAddress.Loopback, port));
            Assert.True(meg201.IsPing);
            Assert.Null(meg201.Send(new byte[] { 0x20 }));
        }
    }
}
