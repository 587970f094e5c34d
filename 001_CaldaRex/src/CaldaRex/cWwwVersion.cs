/*
 * Decides whether a newer release of the program is published on a web host. ExistNewVersion first
 * calls PingSuccess, which resolves the host name and sends one ICMP echo through the nested Icmp
 * class. Only when that succeeds does it download an XML file into the application's startup
 * folder and read its name and ver elements. It then compares the published major and minor
 * numbers with those taken from Common.Verze(). The nested Icmp, IcmpMessage, InformationMessage
 * and EchoMessage classes build the echo request and time its round trip.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace CaldaRex
{
    public class cWwwVersion
    {
        #region Ping

        //This class can be used to ping devices using the ICMP ECHO message type.
        //To do this we must initialize a valid IP object and make the call to Ping.
        //If all goes well a TimeSpan will be returned that represents the time for the ICMP packet to make the round trip.
        public class Icmp
        {
            private IPAddress m_Host;
            private Socket m_ClientSocket;
            private DateTime m_StartTime;
            /// <summary>
            /// One-shot timer whose callback marks the timeout and closes ClientSocket to end a
            /// blocking receive.
            /// </summary>
            private Timer m_PingTimeOut;
            private bool m_HasTimedOut;


            public Icmp(IPAddress host)
            {
                Host = host;
            }
            /// <summary>
            /// Fills a 40-byte echo request with type 8, code 0, zero identifier and sequence, and
            /// 32 data bytes of value 32.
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

                // Computed while CheckSum is still 0 and stored afterwards, so the sum covers the
                // message with that field zeroed.
                Message.CheckSum = Message.GetChecksum();


                return Message.GetObjectBytes();
            }
            /// <summary>
            /// Returns the round trip time, TimeSpan.MaxValue if the timer fired first, or rethrows
            /// any other SocketException.
            /// </summary>
            public TimeSpan Ping(int timeout)
            {
                TimeSpan echoTime;
                EndPoint destination = new IPEndPoint(Host, 0);

                // This can fail without administrator rights; the exception leaves Ping before the
                // timer is created.
                ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);

                byte[] buffer = GetEchoMessageBuffer();
                HasTimedOut = false;
                PingTimeOut = new Timer(new TimerCallback(PingTimedOut), null, timeout, Timeout.Infinite);
                StartTime = DateTime.Now;

                try
                {
                    if (ClientSocket.SendTo(buffer, destination) <= 0)
                        throw new SocketException();

                    // Leaves room for a 20-byte IPv4 header, which raw receives include, so the
                    // ICMP type sits at buffer[20].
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
                    // Set before the callback closes the socket, so the resulting exception is
                    // read as a timeout, not an error.
                    if (HasTimedOut)
                        return TimeSpan.MaxValue;
                    else
                        throw socketException;
                }
                finally
                {
                    ClientSocket.Close();
                    ClientSocket = null;

                    // Runs on every exit, so no timer survives the call.
                    PingTimeOut.Change(Timeout.Infinite, Timeout.Infinite);
                    PingTimeOut.Dispose();
                    PingTimeOut = null;
                }

                // Taken after the cleanup, so closing the socket and disposing the timer count
                // toward the reported time.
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
            /// Type and code take one byte each, the first BitConverter byte of their short; the
            /// checksum fills bytes 2–3.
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
            /// Adds 16-bit words as BitConverter reads them, in the same order GetObjectBytes wrote
            /// them; an odd trailing byte is added alone.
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

                // Two folds, because the first can carry: 0x1FFFF folds to 0x10000, then to
                // 0x10001, and the ushort cast keeps 0x0001 before the complement.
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
            /// Identifier at bytes 4–5 and sequence number at bytes 6–7, after the 4-byte base
            /// header.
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
            /// Header of 8 bytes, then Data if set; with null Data the result is 8 bytes long.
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


        /// <summary>
        /// False when name resolution fails or the ping times out; only the first resolved address
        /// is tried. A ping that can't be sent (no rights for a raw socket, an IPv6 address) gives
        /// true, so that the caller's own request finds out whether the host answers.
        /// </summary>
        public static bool PingSuccess(string hostAdress)
        {
            Icmp netPing;
            try
            {
                // Dns.GetHostAddresses also accepts an IP literal; a lookup failure, or an empty
                // result that makes [0] throw, is logged and gives false.
                netPing = new Icmp(System.Net.Dns.GetHostAddresses(hostAdress)[0]);
            }
            catch (Exception exc)
            {
                Log.Write(Log.enmMessageType.Warning, string.Format("{0}:{1}", hostAdress, exc.Message), Log.enmLevel.None);
                return false;
            }
            // Milliseconds until the timer ends the wait; a timeout comes back as
            // TimeSpan.MaxValue and gives false.
            int iTimeout = 1000;
            try
            {
                TimeSpan tUroven = netPing.Ping(iTimeout);
                return !tUroven.Equals(TimeSpan.MaxValue);
            }
            catch
            {
            }
            return true;
        }
        #endregion


        public static bool ExistNewVersion(string hostAdress, string urlInfoXml, string elementName)
        {
            // Name used both for the download target and for the file read below.
            string strNameXml = "info.xml";
            // An unreachable host skips the download, and the method returns false.
            if (PingSuccess(hostAdress))
            {
                Log.Write(Log.enmMessageType.Info, string.Format("Checking SW version on www"), Log.enmLevel.None);
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // Downloads into the startup folder, where the check below reads it.
                        client.DownloadFile(urlInfoXml, Application.StartupPath + "\\" + strNameXml);
                    }
                    catch (Exception exc)
                    {
                        Log.Write(Log.enmMessageType.Warning, string.Format("Check www:{0}", exc.Message), Log.enmLevel.None);
                    }
                }
                // The file is used only if written within the last minute: a failed download is
                // merely logged, and an older copy from an earlier run fails this test.
                FileInfo fInfo = new FileInfo(Application.StartupPath + "\\" + strNameXml);
                if (fInfo.Exists && DateTime.Now.Subtract(fInfo.LastWriteTime).TotalMinutes < 1)//je novy
                {
                    // Slot 0 gets the text of the name element and slot 1 that of the ver element;
                    // either stays null when its element is absent.
                    string[] strGet = new string[2];
                    using (XmlTextReader textReader = new XmlTextReader(Application.StartupPath + "\\" + strNameXml))
                    {
                        // With no resolver, DTDs or external entities named in the downloaded file
                        // are not fetched.
                        textReader.XmlResolver = null;
                        // Element names are matched case-insensitively; a later element with the
                        // same name overwrites an earlier one.
                        while (textReader.Read())
                        {
                            if (textReader.Name.ToLower() == "name")
                            {
                                strGet[0] = textReader.ReadString();
                            }
                            else if (textReader.Name.ToLower() == "ver")
                            {
                                strGet[1] = textReader.ReadString();
                            }
                        }
                    }
                    // A file for another product, or one with no name element, gives false.
                    if (strGet[0] == elementName)
                    {
                        int iNewMajor = -1, iNewMinor = -1;
                        // The published and the running version strings go through the same
                        // GetMajorMinor call with the same second argument, so they are split
                        // alike.
                        Common.GetMajorMinor(strGet[1], 0, out iNewMajor, out iNewMinor);

                        int iActMajor = -1, iActMinor = -1;
                        Common.GetMajorMinor(Common.Verze(), 0, out iActMajor, out iActMinor);

                        // Compares only when none of the four parts equals -1; otherwise the
                        // method falls through to false.
                        if (iNewMajor != -1 && iNewMinor != -1 && iActMajor != -1 && iActMinor != -1)
                        {
                            bool bIsNew = false;
                            // Major decides first, minor only on equal majors: running 2.5 against
                            // published 2.7 gives true, running 3.0 against 2.9 gives false, and
                            // equal versions give false.
                            if (iActMajor < iNewMajor)
                                bIsNew = true;
                            else if (iActMajor == iNewMajor)
                            {
                                bIsNew = iNewMinor > iActMinor;
                            }
                            return bIsNew;
                        }
                    }
                }
            }
            return false;
        }
    }
}
