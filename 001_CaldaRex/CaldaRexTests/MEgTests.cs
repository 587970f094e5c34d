using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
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
                // The configuration arrives asynchronously, so the test polls every 50 ms for up
                // to 10 s.
                while (!kanal.IsConfigFilled && DateTime.Now.Subtract(start).TotalSeconds < 10)
                    Thread.Sleep(50);
                Assert.True(kanal.IsConfigFilled);
                Assert.Equal(1202, kanal.Adresa104);
                // the unit's IZP is read but not listed
                Assert.Equal(new[] { "2002:73744", "3003:131072", "4004:196608" },
                    kanal.Pristroje.SelectMany(p => p.Bloky).Select(b => b.VyrCislo + ":" + b.Offset202));

                // rEXT to serial 3003 returns the two sent bytes followed by three more from the
                // unit. An unknown serial and an unknown command code both give null.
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
        public void MEg201SendJoinsAReplyInPiecesUpToItsBuffer()
        {
            // Two pieces sent 60 ms apart must come back as one five-byte reply, so Send keeps
            // reading after the first piece.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, SendToUnit(new byte[] { 1, 2, 3 }, new byte[] { 4, 5 }));
            byte[] longReply = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            // The unit sends 300 bytes but only the first 256 come back, the size of Send's
            // buffer.
            Assert.Equal(longReply.Take(256), SendToUnit(longReply));
        }

        /// <summary>
        /// One Send to a unit on loopback that replies in the given pieces.
        /// </summary>
        private static byte[] SendToUnit(params byte[][] pieces)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread unit = new Thread(() =>
            {
                using (Socket client = listener.AcceptSocket())
                {
                    client.NoDelay = true;
                    byte[] request = new byte[16];
                    // Waits for the request before replying. Its content is not checked.
                    client.Receive(request);
                    foreach (byte[] piece in pieces)
                    {
                        client.Send(piece);
                        // NoDelay and the 60 ms pause make each piece likely to arrive on its own.
                        Thread.Sleep(60);
                    }
                    // Holds the socket open for 200 ms after the last piece before closing it.
                    Thread.Sleep(200);
                }
            });
            unit.Start();
            try
            {
                cMEg201 meg201 = new cMEg201(new cMEg201.cKanal(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
                // Run as a task so that a hanging Send fails the test after 5 s instead of
                // blocking it.
                Task<byte[]> send = Task.Run(() => meg201.Send(new byte[] { 0x20 }));
                Assert.True(send.Wait(5000));
                return send.Result;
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
            // Starting and stopping a listener yields a port where nothing listens.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            cMEg201 meg201 = new cMEg201(new cMEg201.cKanal(IPAddress.Loopback, port));
            // Loopback answers the ping, so IsPing is true, yet the connection is refused and Send
            // returns null.
            Assert.True(meg201.IsPing);
            Assert.Null(meg201.Send(new byte[] { 0x20 }));
            // a ping that can't be sent (the raw IPv4 socket and an IPv6 unit) leaves Send to try the unit
            Assert.True(new cMEg201(new cMEg201.cKanal(IPAddress.IPv6Loopback, port)).IsPing);
        }
    }
}
