/*
 * Exchanges raw byte messages with a device over TCP at the address and port held in a cKanal,
 * gated by an ICMP reachability check. The constructor pings once and stores the result in IsPing.
 * Send refuses to talk while IsPing is false; otherwise it opens a fresh connection, writes the
 * request, waits up to half a second for a reply, reads it and closes the socket again, so no
 * connection lasts between calls. The nested Icmp class times an echo request built by
 * EchoMessage, which adds a data block to InformationMessage's identifier and sequence fields,
 * which in turn extend IcmpMessage's type, code and checksum.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Text;

namespace CaldaRex
{
    public class cMEg201
    {
        /// <summary>
        /// Reachability flag, set by Ping in the constructor, by any later Ping call or directly
        /// through IsPing, and read by Send before every exchange.
        /// </summary>
        private bool m_Ping;
        /// <summary>
        /// Null between calls: Send creates it on demand, and its finally block closes and clears
        /// it.
        /// </summary>
        private Socket m_Socket;

        public bool IsPing
        {
            get { return m_Ping; }
            set { m_Ping = value; }
        }

        cKanal m_Kanal = null;

        /// <summary>
        /// Ping runs here, so construction blocks for up to about one second, the ping timeout,
        /// when the device does not answer.
        /// </summary>
        public cMEg201(cKanal Kanal)
        {
            m_Kanal=Kanal;
            Ping();
        }

        /// <summary>
        /// Returns the reply trimmed to the bytes received. Returns null when IsPing is false, the
        /// socket reports an error, nothing becomes readable within 500 ms, or a SocketException
        /// occurs.
        /// </summary>
        public byte[] Send(byte[] DataIn)
        {
            byte[] DataOut = null;

            try
            {
                // No network work is done for a device that failed the last ping; the finally
                // block still runs but finds no socket.
                if(!IsPing)
                    return DataOut;

                if (m_Socket == null)
                {
                    m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }

                if (!m_Socket.Connected)
                {
                    m_Socket.Connect(new IPEndPoint(m_Kanal.IPAdresa, m_Kanal.Port));
                }

                // Poll timeouts are in microseconds, so 10000 is 10 ms; an error state ends the
                // call with null before anything is sent.
                if (m_Socket.Poll(10000, SelectMode.SelectError))
                {
                    return DataOut;
                }

                // If the socket is not writable within 10 ms the request is not sent, yet the read
                // wait below still runs.
                if (m_Socket.Poll(10000, SelectMode.SelectWrite))
                {
                    m_Socket.Send(DataIn);
                    //pauza nutna, pak An201 neodpovi
                    Thread.Sleep(50);
                }

                // Waits up to 500000 microseconds, half a second, for the first reply bytes; if
                // none arrive, DataOut stays null.
                if (m_Socket.Poll(500000, SelectMode.SelectRead))
                {
                    DataOut = new byte[256];
                    int iN = 0;
                    // Each Receive writes behind the bytes already received, while iN adds up the
                    // counts across iterations; a reply longer than the buffer is cut at 256 bytes.
                    do
                    {
                        iN += m_Socket.Receive(DataOut, iN, DataOut.Length - iN, SocketFlags.None);
                        // The pause gives further reply bytes time to arrive, so that Available is
                        // nonzero when the device answers in pieces.
                        Thread.Sleep(20);
                    } while (m_Socket.Available > 0 && iN < DataOut.Length);

                    // Trims the buffer to the count actually read; for example, a 12-byte reply
                    // leaves a 12-element array.
                    Array.Resize(ref DataOut, iN);
                }
            }
            catch (SocketException exc)
            {
                // A reply broken off midway is no reply.
                DataOut = null;
                // A connection reset by the peer is logged as a warning, everything else as an error.
                if (exc.ErrorCode == (int)SocketError.ConnectionReset)
                {   //spadnul ethernet konvertor
                    Log.Write(Log.enmMessageType.Warning, string.Format("MEg201.Send():ConnectionReset"), Log.enmLevel.None);
                }
                else
                {
                    Log.Write(Log.enmMessageType.Error, string.Format("MEg201.Send():{0}", exc.Message), Log.enmLevel.None);
                }    
            }
            finally
            {
                // Runs on every exit, the early returns included, so the next Send always starts
                // with a new socket.
                if (m_Socket != null)
                {
                    // Shutdown is called only on a connected socket; Close alone ends one that
                    // never connected.
                    if (m_Socket.Connected)
                        m_Socket.Shutdown(SocketShutdown.Both);
                    m_Socket.Close();
                    m_Socket=null;
                }
            }
            return DataOut;
        }

        #region Ping

        /// <summary>
        /// Sets IsPing from one ICMP echo with a 1000 ms timeout. A ping that can't be sent (no
        /// rights for a raw socket, a socket error) sets IsPing, so that Send tries the device.
        /// </summary>
        public void Ping()
        {
            int iTimeout = 1000;
            // A null IPAdresa makes Icmp throw ArgumentNullException here, before the try, so the
            // exception leaves Ping and the constructor.
            Icmp netPing = new Icmp(m_Kanal.IPAdresa);

            try
            {
                TimeSpan tUroven = netPing.Ping(iTimeout);
                // TimeSpan.MaxValue is how Icmp.Ping reports a timeout; any measured round trip
                // counts as reachable.
                IsPing = !tUroven.Equals(TimeSpan.MaxValue);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Network error.");
                Log.Write(Log.enmMessageType.Warning, string.Format("MEg201.Ping():{0}", exc.Message), Log.enmLevel.None);
                IsPing = true;
            }
        }
        #endregion

        #region Classes
        //Tato třída slouží k definování nového kanálu pro komunikaci.
        public class cKanal
        {
            /// <summary>
            /// Address and port that Send connects to; Ping uses the address as its target.
            /// </summary>
            public IPAddress IPAdresa;
            public int Port;
            public cKanal(IPAddress IPAdresa, int Port)
            {
                this.IPAdresa = IPAdresa;
                this.Port = Port;
            }
        }

        //This class can be used to ping devices using the ICMP ECHO message type.
        //To do this we must initialize a valid IP object and make the call to Ping.
        //If all goes well a TimeSpan will be returned that represents the time for the ICMP packet to make the round trip.
        public class Icmp
        {
            private IPAddress m_Host;
            /// <summary>
            /// Holds a socket only during one Ping call; both the finally block and the timer
            /// callback close it.
            /// </summary>
            private Socket m_ClientSocket;
            private DateTime m_StartTime;
            private Timer m_PingTimeOut;
            private bool m_HasTimedOut;

            public Icmp(IPAddress host)
            {
                Host = host;
            }

            /// <summary>
            /// Builds a 40-byte echo request: type 8, code 0, identifier and sequence 0, then 32
            /// data bytes each set to 32. The checksum is computed while CheckSum is still 0 and
            /// stored afterwards, because it must cover the message with that field zeroed.
            /// </summary>
            protected byte[] GetEchoMessageBuffer()
            {
                EchoMessage Message = new EchoMessage();
                Message.Type = 8;
                Message.Data = new byte[32];

                for (int i = 0; i < 32; i++)
                {
                    Message.Data[i] = 32;
                }

                Message.CheckSum=Message.GetChecksum();


                return Message.GetObjectBytes();
            }

            public TimeSpan Ping()
            {
                // Uses a 1000 ms timeout.
                return Ping(1000);
            }

            /// <summary>
            /// Returns the time from just before the send until an echo reply is read. Returns
            /// TimeSpan.MaxValue when the timer fires first, and rethrows any other
            /// SocketException. The timer callback closes the socket, which turns the blocking
            /// ReceiveFrom into the exception the catch block maps to a timeout.
            /// </summary>
            public TimeSpan Ping(int timeout)
            {
                TimeSpan echoTime;
                // Port 0 because ICMP has no ports; SendTo still needs an endpoint.
                EndPoint destination = new IPEndPoint(Host, 0);

                // Creating a raw ICMP socket usually needs administrator rights; a failure here
                // throws before the timer exists.
                ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);

                byte[] buffer = GetEchoMessageBuffer();
                HasTimedOut = false;
                // One-shot timer: it fires once, after timeout milliseconds, and does not repeat.
                PingTimeOut = new Timer(new TimerCallback(PingTimedOut), null, timeout, Timeout.Infinite);
                StartTime = DateTime.Now;

                try
                {
                    if (ClientSocket.SendTo(buffer, destination) <= 0)
                        throw new SocketException();

                    // Raw IPv4 receives include the IP header, so 20 extra bytes hold a header
                    // without options and the ICMP type lands at buffer[20].
                    buffer = new byte[buffer.Length + 20];

                    // Only type 0, the echo reply, ends the wait; other ICMP messages (destination
                    // unreachable, the request itself on loopback) are skipped.
                    do
                    {
                        if (ClientSocket.ReceiveFrom(buffer, ref destination) <= 0)
                            throw new SocketException();
                    } while (buffer[20] != 0);
                }
                catch (SocketException socketException)
                {
                    // The callback sets HasTimedOut before it closes the socket, so the exception
                    // caused by that close is reported as a timeout.
                    if (HasTimedOut)
                        return TimeSpan.MaxValue;
                    else
                        throw socketException;
                }
                finally
                {
                    ClientSocket.Close();
                    ClientSocket = null;

                    // Disarms and releases the timer on every exit: after a reply, after a timeout
                    // or after a failed send.
                    PingTimeOut.Change(Timeout.Infinite, Timeout.Infinite);
                    PingTimeOut.Dispose();
                    PingTimeOut = null;
                }

                // Measured after the finally block, so closing the socket and disposing the timer
                // count toward the reported time.
                echoTime = DateTime.Now.Subtract(StartTime);

                return echoTime;
            }

            /// <summary>
            /// Runs on a thread pool thread while the finally block may close and clear
            /// ClientSocket, so it works on its own copy of the reference.
            /// </summary>
            protected void PingTimedOut(object state)
            {
                HasTimedOut = true;
                Socket socket = ClientSocket;
                if (socket != null)
                    socket.Close();
            }

            #region Properties

            protected IPAddress Host
            {
                get { return m_Host; }
                set
                {
                    if (value == null)
                        throw new ArgumentNullException();

                    m_Host = value;
                }
            }

            protected Socket ClientSocket
            {
                get { return m_ClientSocket; }
                set { m_ClientSocket = value; }
            }

            protected DateTime StartTime
            {
                get { return m_StartTime; }
                set { m_StartTime = value; }
            }

            protected Timer PingTimeOut
            {
                get { return m_PingTimeOut; }
                set { m_PingTimeOut = value; }
            }

            protected bool HasTimedOut
            {
                get { return m_HasTimedOut; }
                set { m_HasTimedOut = value; }
            }

            #endregion
            ~Icmp()
            {
                if (ClientSocket != null)
                    ClientSocket.Close();
            }
        }


        public abstract class IcmpMessage
        {
            private byte m_Type = 0;
            private byte m_Code = 0;
            private ushort m_CheckSum = 0;

            public IcmpMessage()
            {
            }

            #region Properties

            public byte Type
            {
                get { return m_Type; }
                set { m_Type = value; }
            }

            public byte Code
            {
                get { return m_Code; }
                set { m_Code = value; }
            }

            public ushort CheckSum
            {
                get { return m_CheckSum; }
                set { m_CheckSum = value; }
            }

            #endregion

            /// <summary>
            /// Writes the type at byte 0, the code at byte 1 and the checksum at bytes 2 and 3. For
            /// type and code only the first of the short's BitConverter bytes is kept, which on a
            /// little-endian machine is the value itself.
            /// </summary>
            public virtual Byte[] GetObjectBytes()
            {
                Byte[] result = new Byte[4];

                Array.Copy(BitConverter.GetBytes((short)Type), 0, result, 0, 1);
                Array.Copy(BitConverter.GetBytes((short)Code), 0, result, 1, 1);
                Array.Copy(BitConverter.GetBytes(CheckSum), 0, result, 2, 2);

                return result;
            }

            /// <summary>
            /// Ones' complement sum over the 16-bit words of the serialized message. Words are read
            /// with BitConverter in the same byte order GetObjectBytes wrote them. An odd trailing
            /// byte is added on its own.
            /// </summary>
            public ushort GetChecksum()
            {
                ulong nChecksum = 0;
                Byte[] bMessage = GetObjectBytes();
                int i = 0;

                for (; i < bMessage.Length - 1; i += 2)
                {
                    nChecksum += BitConverter.ToUInt16(bMessage, i);
                }

                if (i != bMessage.Length)
                    nChecksum += bMessage[i];

                // Folds carries back into the low 16 bits, twice because the first fold can carry
                // again: 0x1FFFF becomes 0x1 + 0xFFFF = 0x10000, then 0x10000 + 0x1 = 0x10001, and
                // the cast keeps 0x0001 before the complement.
                nChecksum = (nChecksum >> 16) + (nChecksum & 0xffff);
                nChecksum += (nChecksum >> 16);

                return (ushort)(~nChecksum);
            }
        }

        public class InformationMessage : IcmpMessage
        {
            private UInt16 m_Identifier = 0;
            private UInt16 m_SequenceNumber = 0;

            public InformationMessage()
            {
            }

            #region Properties

            public UInt16 Identifier
            {
                get { return m_Identifier; }
                set { m_Identifier = value; }
            }

            public UInt16 SequenceNumber
            {
                get { return m_SequenceNumber; }
                set { m_SequenceNumber = value; }
            }

            #endregion

            /// <summary>
            /// Extends the 4-byte header with the identifier at bytes 4–5 and the sequence number
            /// at bytes 6–7, both in machine byte order.
            /// </summary>
            public override Byte[] GetObjectBytes()
            {
                Byte[] result = new Byte[8];

                Array.Copy(base.GetObjectBytes(), 0, result, 0, 4);
                Array.Copy(BitConverter.GetBytes(Identifier), 0, result, 4, 2);
                Array.Copy(BitConverter.GetBytes(SequenceNumber), 0, result, 6, 2);

                return result;
            }
        }

        public class EchoMessage : InformationMessage
        {
            private byte[] m_Data;

            public EchoMessage()
            {
            }

            #region Properties

            public byte[] Data
            {
                get { return m_Data; }
                set { m_Data = value; }
            }

            #endregion

            /// <summary>
            /// Appends Data after the 8-byte header; with null Data the message is the header
            /// alone.
            /// </summary>
            public override Byte[] GetObjectBytes()
            {
                int iLength = 8;

                if (Data != null)
                    iLength += Data.Length;

                Byte[] result = new Byte[iLength];

                Array.Copy(base.GetObjectBytes(), 0, result, 0, 8);

                if (Data != null)
                    Array.Copy(Data, 0, result, 8, Data.Length);

                return result;
            }
        }
        #endregion
    }
}
