/*
 * Drives MEg202 units over IEC 60870-5-104 through the native P60870-5-104.dll, which is declared
 * in the nested DllWrapper. Init(list) stores the cKanal list and starts a background thread. That
 * thread creates a native station (TcpServer) or master for each cKanal, then polls until the
 * connected cKanal objects have their device table read into cPristroj and cBlok entries. Every
 * request goes through SendDevCommand, which calls the native send and blocks on m_SendDevEvent
 * until the native OnRecvData callback stores the reply in m_OnRecvData, or OnConnect reports a
 * disconnect. OnConnect, called from native code, sets IsConnected and the native IDs on the
 * cKanal entries it matches by IP address. Dispose stops the worker and releases all native
 * devices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace CaldaRex
{
    /// <summary>
    /// All state is static, so the process has one cKanal list, one pending reply buffer and one
    /// worker thread at a time.
    /// </summary>
    public static class cMEg202
    {

        #region declaration
        /// <summary>
        /// The numeric values match the type byte at the start of each 8-byte entry that
        /// ReadPeriferie parses, and only 1 to 4 are accepted there.
        /// </summary>
        public enum enmTypPeriferie { IZP = 1, MEg61 = 2, MEg40 = 3, MEg70 = 4 };
        /// <summary>
        /// The IP, port and TcpServer values come from the caller; the IDs, Adresa104 and both
        /// flags are filled at run time by the native callbacks and the worker thread.
        /// </summary>
        public class cKanal
        {
            /// <summary>
            /// For a TcpServer cKanal, CreateServer overwrites this with an IPv4 address of the
            /// local host; OnConnect compares it with the address the native library reports.
            /// </summary>
            public IPAddress IPAdresa;
            public int Port = 0;
            /// <summary>
            /// Chooses CreateServer (true) or CreateClient (false) in the worker thread.
            /// </summary>
            public bool TcpServer = false;
            /// <summary>
            /// Common address used for unicast commands. It is learned from the rADDR104 broadcast
            /// reply and read as UInt16, so it stays in 0..65535; 0 and 65535 both count as not
            /// found.
            /// </summary>
            public Int32 Adresa104 = 0;
            /// <summary>
            /// Native device handles, where 0 means no device. CreateServer sets StationID,
            /// CreateClient sets MasterID, and OnConnect overwrites both with the values the native
            /// callback passes.
            /// </summary>
            public UInt32 StationID = 0;
            public UInt32 MasterID = 0;
            /// <summary>
            /// Written by OnConnect on the native callback thread and read by the worker thread and
            /// by SendDevCommand.
            /// </summary>
            public bool IsConnected = false;
            /// <summary>
            /// Set by ReadPeriferie once its four pages have been requested, whether or not any
            /// page answered; after that the worker loop no longer queries this cKanal.
            /// </summary>
            public bool IsConfigFilled = false;
            /// <summary>
            /// Filled by FillDataFromPeriferie with one cPristroj per accepted MEg61, MEg40 or
            /// MEg70 entry; the public SendDevCommand searches these blocks by VyrCislo.
            /// </summary>
            public List<cPristroj> Pristroje;

            public cKanal(IPAddress IPAdresa, int Port, bool TcpServer)
            {
                this.IPAdresa = IPAdresa;
                this.Port = Port;
                this.TcpServer = TcpServer;
                this.Pristroje = new List<cPristroj>();
            }
        }
        public class cPristroj
        {
            public string Nazev;
            public Collection<cBlok> Bloky;

            public cPristroj()
            {
                this.Bloky = new Collection<cBlok>();
            }
        }
        /// <summary>
        /// Created by FillDataFromPeriferie with Faze 1, the serial number from the device table
        /// and the offset returned by rEXT.
        /// </summary>
        public class cBlok
        {
            public Type Typ;
            public Int32 Faze;
            public Int32 VyrCislo;
            /// <summary>
            /// The 24-bit value built from bytes 2 to 4 of the rEXT reply, or 0 when all three
            /// tries fail.
            /// </summary>
            public Int32 Offset202;
        }
        public class cPeriferie
        {
            public enmTypPeriferie Typ;
            public object Periferie;
        }
        /// <summary>
        /// Fields shared by every device-table entry: Com from byte 1, VyrCislo from bytes 2-3,
        /// GprsKanal from byte 4, and ExtensionOffset from the rEXT query.
        /// </summary>
        public abstract class cParametry
        {
            public byte Com;
            public UInt16 VyrCislo;
            public byte GprsKanal;
            public Int32 ExtensionOffset;
        }
        /// <summary>
        /// KlidovyStav comes from entry byte 5 and NulovaciVystup from byte 6.
        /// </summary>
        public class cIzpParam : cParametry
        {
            public byte KlidovyStav;
            public byte NulovaciVystup;
        }
        /// <summary>
        /// KlidovyStav comes from entry byte 5 and StavoveBity from byte 6.
        /// </summary>
        public class cMEg61Param : cParametry
        {
            public byte KlidovyStav;
            public byte StavoveBity;
        }


        /// <summary>
        /// OdchylkaU, OdchylkaI and Cas come from entry bytes 5, 6 and 7.
        /// </summary>
        public class cMEg40Param : cParametry
        {
            public byte OdchylkaU;
            public byte OdchylkaI;
            public byte Cas;
            public Int32 ExtensionMaskaHodnot;
        }
        /// <summary>
        /// Filled from the same entry bytes as cMEg40Param.
        /// </summary>
        public class cMEg70Param : cParametry
        {
            public byte OdchylkaU;
            public byte OdchylkaI;
            public byte Cas;
            public Int32 ExtensionMaskaHodnot;
        }
        #region IEC104
        //vlastni knihovna
        static DllWrapper.CallBackConnect m_CallBackConnect;
        /// <summary>
        /// The three delegates live in static fields so they stay reachable for as long as the
        /// native library may call them; Init creates each one only once.
        /// </summary>
        static DllWrapper.CallBackRecvASDU m_CallBackRecvASDU;
        static DllWrapper.CallBackRecvData m_CallBackRecvData;

        /// <summary>
        /// Hand-off buffer between OnRecvData on the native thread and SendDevCommand on the
        /// caller's thread. It is cleared before each attempt, so null after the wait means no data
        /// arrived; because every cKanal shares it, only one command can be in flight at a time.
        /// </summary>
        static byte[] m_OnRecvData = null;
        #endregion
        #endregion

        #region private fields
        /// <summary>
        /// Set by Dispose; it is volatile so the worker loop sees a write made on another thread.
        /// </summary>
        volatile static bool mStop;

        /// <summary>
        /// Replaced by Init(list), then enumerated without a lock by the worker thread, OnConnect
        /// and both SendDevCommand overloads.
        /// </summary>
        static List<cKanal> m_Kanaly = new List<cKanal>();

        /// <summary>
        /// Auto-reset event, set by OnRecvData after every reply or error and by OnConnect on a
        /// disconnect, and waited on by SendDevCommand.
        /// </summary>
        static AutoResetEvent m_SendDevEvent = new AutoResetEvent(false);
        /// <summary>
        /// Taken only by OnRecvASDU, so it serialises ASDU callbacks with one another but not with
        /// the other methods.
        /// </summary>
        static object zamek = new object();

        static Thread m_Thr;
        #endregion

        #region public methods
        /// <summary>
        /// Creates the three callback delegates on its first run and does nothing afterwards, so
        /// the worker can call it once per cKanal. The DLL file is only looked for on that first
        /// call, in the directory from Common.GetActualDirectory. If the file is missing, the
        /// exception is thrown after m_CallBackConnect is already set, so a later call does not
        /// check the file again.
        /// </summary>
        public static void Init()
        {
            //vlastni knihovna
            if (m_CallBackConnect == null)
            {
                m_CallBackConnect = new DllWrapper.CallBackConnect(OnConnect);
                string dllFile = Common.GetActualDirectory() + "\\" + DllWrapper.P104LIBRARYNAME;

                if (!System.IO.File.Exists(dllFile))
                {
                    throw new Exception(string.Format("Soubor {0} neexistuje.", DllWrapper.P104LIBRARYNAME));
                }
            }
            if (m_CallBackRecvASDU == null)
            {
                m_CallBackRecvASDU = new DllWrapper.CallBackRecvASDU(OnRecvASDU);
            }
            if (m_CallBackRecvData == null)
            {
                m_CallBackRecvData = new DllWrapper.CallBackRecvData(OnRecvData);
            }

        }
        /// <summary>
        /// Stores the list by reference and starts a background worker. Each call starts another
        /// thread and overwrites m_Thr, and IsBackground means the thread does not keep the process
        /// alive.
        /// </summary>
        public static void Init(List<cKanal> Kanaly)
        {
            m_Kanaly = Kanaly;

            m_Thr = new Thread(DoThread);
            m_Thr.IsBackground = true;
            m_Thr.Start();

        }


        /// <summary>
        /// Sets mStop and waits for the worker. The worker also ends on its own once configuration
        /// is read, in which case Join returns at once. Native devices are released only when a
        /// worker was started.
        /// </summary>
        public static void Dispose()
        {
            mStop = true;
            if (m_Thr != null)
            {
                m_Thr.Join();
                DllWrapper.DisposeAllDevices();
            }
        }

        /// <summary>
        /// The first phase starts one native device per cKanal. The second phase repeats passes
        /// over the connected cKanal objects until their configuration is read or Dispose sets
        /// mStop.
        /// </summary>
        static void DoThread()
        {
            try
            {
                foreach (var kanal in m_Kanaly)
                {
                    // On its first call this throws if the DLL file is missing, before any device
                    // is created.
                    Init();

                    // A master is created for a cKanal that is not a TcpServer and is given
                    // IPAdresa as the server address.
                    if (kanal.TcpServer)
                    {
                       CreateServer(kanal);
                    }
                    else
                    {
                        CreateClient(kanal);
                    }
                }


                // Passes run with no delay between them, and a pass does nothing until OnConnect
                // has marked some cKanal as connected.
                while (!mStop)
                {
                    // The query is evaluated again on each enumeration, so it reflects the
                    // IsConnected flags OnConnect has set by then.
                    var pripojeneKanaly = from p in m_Kanaly where p.IsConnected == true select p;

                    foreach (var kanal in pripojeneKanaly)
                    {
                        if (!kanal.IsConfigFilled)
                        {
                            //zjistím adresu u tcp klienta
                            for (byte i = 0; i < 4; i++)
                            {
                                // Sends up to four broadcast rADDR104 requests with parameter 0 to
                                // 3. Broadcast is needed because Adresa104 is not yet known. The
                                // first reply whose UInt16 at byte 96 (1 + 64 + 31) is not 65535
                                // supplies the address.
                                byte[] res = SendDevCommand((Int16)MEgA_Comm.MEgCmd.rADDR104, kanal, new byte[] { i }, true);
                                if (res == null)
                                {
                                    Log.Write(Log.enmMessageType.Error, string.Format("Adresa104 - není odpověď na broadcast příkaz"), Log.enmLevel.None);
                                    continue;
                                }
                                // For example, reply bytes 96-97 equal to 0x2C, 0x01 give 300 on a
                                // little-endian machine.
                                kanal.Adresa104 = BitConverter.ToUInt16(res, 1 + 64 + 31);
                                if (kanal.Adresa104 == UInt16.MaxValue)
                                    continue;
                                break;
                            }
                            // Covers both a missing reply, where Adresa104 keeps its earlier value
                            // (0 at first), and a reply of 65535; the cKanal is tried again on the
                            // next pass.
                            if (kanal.Adresa104 == 0 || kanal.Adresa104 == UInt16.MaxValue)
                            {
                                Log.Write(Log.enmMessageType.Warning, string.Format("Nesprávná adresa104={0}", kanal.Adresa104), Log.enmLevel.None);
                                continue;
                            }
                            Log.Write(Log.enmMessageType.Warning, string.Format("Čekám na konfiguraci periferii - adresa104={0}", kanal.Adresa104), Log.enmLevel.None);
                            // ReadPeriferie sends unicast commands, so it depends on the Adresa104
                            // just found.
                            ReadPeriferie(kanal);
                            Log.Write(Log.enmMessageType.Info, string.Format("Konfigurace periferii načteny"), Log.enmLevel.None);
                        }
                    }

                    // Example: with three cKanal, two connected and both read, 2 == 2 and the loop
                    // ends; with none connected it keeps polling. IsConfigFilled is counted over
                    // every cKanal, connected or not.
                    int pocetPripojenychKanalu = (from p in m_Kanaly where p.IsConnected == true select p).Count();
                    int pocetNactenychKanalu = (from p in m_Kanaly where p.IsConfigFilled == true select p).Count();

                    if (pocetPripojenychKanalu > 0 && pocetPripojenychKanalu == pocetNactenychKanalu)
                        break;
                }                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns -1 when Port is not positive or the station cannot be created, and otherwise the
        /// StartDevice result, where cresOK is 0.
        /// </summary>
        static int CreateServer(cKanal Kanal)
        {
            if (Kanal.Port <= 0)
                return -1;

            // The loop keeps the last IPv4 address the host reports; if none is IPv4, IPAdresa
            // keeps its configured value.
            IPHostEntry IPs = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in IPs.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    Kanal.IPAdresa = ip;
                }
            }

            // A returned ID of 0 means the native library could not create the station.
            Kanal.StationID = DllWrapper.CreateStation();
            if (Kanal.StationID == 0)
            {
                Log.Write(Log.enmMessageType.Error, string.Format("Chyba pri vytvoreni objektu TCP server"), Log.enmLevel.None);
                return -1;
            }

            //nastavi se vlastni parametry
            DllWrapper.SetParameter(Kanal.StationID, DllWrapper.cparServerPort, Kanal.Port);
            // Uses the same timer values as CreateClient; per the constants block, cparTime1 to
            // cparTime3 are IEC 60870-5-104 parameters.
            DllWrapper.SetParameter(Kanal.StationID, DllWrapper.cparTime1, 60);
            DllWrapper.SetParameter(Kanal.StationID, DllWrapper.cparTime2, 10);
            DllWrapper.SetParameter(Kanal.StationID, DllWrapper.cparTime3, 300);

            DllWrapper.in_addr ServerIP = new DllWrapper.in_addr(Kanal.IPAdresa);

            // The delegates passed here are the static fields set in Init(), so they stay
            // referenced while the device runs.
            int result = DllWrapper.StartDevice(Kanal.StationID, ServerIP, m_CallBackConnect, m_CallBackRecvASDU);
            if (result != DllWrapper.cresOK)
            {
                Log.Write(Log.enmMessageType.Error, string.Format("Připojení k TCP serveru {0} -  chyba:{1}", Kanal.IPAdresa.ToString(), result), Log.enmLevel.None);
                return result;
            }
            return DllWrapper.cresOK;
        }
        /// <summary>
        /// Disposes any master already on this cKanal first, even when Port is invalid. Returns -2
        /// for a non-positive Port, -1 if CreateMaster returns 0, and otherwise the StartDevice
        /// result.
        /// </summary>
        static int CreateClient(cKanal Kanal)
        {
            if (Kanal.MasterID != 0)
            {
                DllWrapper.DisposeDevice(Kanal.MasterID); //zajisti odpojeni pri vstupu do nastaveni
            }

            if (Kanal.Port <= 0)
                return -2;

            Kanal.MasterID = DllWrapper.CreateMaster();
            if (Kanal.MasterID == 0)
            {
                Log.Write(Log.enmMessageType.Error, string.Format("Chyba pri vytvoreni objektu TCP klient"), Log.enmLevel.None);
                return -1;
            }

            //nastavi se vlastni parametry
            DllWrapper.SetParameter(Kanal.MasterID, DllWrapper.cparServerPort, Kanal.Port);
            DllWrapper.SetParameter(Kanal.MasterID, DllWrapper.cparTime1, 60);
            DllWrapper.SetParameter(Kanal.MasterID, DllWrapper.cparTime2, 10);
            DllWrapper.SetParameter(Kanal.MasterID, DllWrapper.cparTime3, 300);

            // in_addr takes the first four bytes of IPAdresa, so an IPv4 address is expected.
            DllWrapper.in_addr ServerIP = new DllWrapper.in_addr(Kanal.IPAdresa);

            int result = DllWrapper.StartDevice(Kanal.MasterID, ServerIP, m_CallBackConnect, m_CallBackRecvASDU);
            if (result != DllWrapper.cresOK)
            {
                Log.Write(Log.enmMessageType.Error, string.Format("Připojení k TCP serveru {0} -  chyba:{1}", Kanal.IPAdresa.ToString(), result), Log.enmLevel.None);
                return result;
            }
            return DllWrapper.cresOK;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Reads the device table in four pages of 16 entries, starting at 0, 16, 32 and 48, with 8
        /// bytes per entry. A missing reply or one of any other length skips that page. For each
        /// entry whose first byte is 1 to 4, it queries rEXT for the entry's offset; MEg61, MEg40
        /// and MEg70 entries are then added as cPristroj through FillDataFromPeriferie.
        /// </summary>
        static void ReadPeriferie(cKanal Kanal)
        {
            if (Kanal == null)
                return;

            // offset counts accepted entries across all pages and is the first rEXT argument. At
            // most 64 entries can be accepted, so the byte cannot wrap.
            byte offset = 0;
            byte pocetPripojenychPeriferii = 16;

            for (byte pozice = 0; pozice < 4; pozice++)
            {
                // Example: pozice 2 sends {32, 16}, and a valid reply is 16 * 8 = 128 bytes.
                byte[] res = SendDevCommand((Int16)MEgA_Comm.MEgCmd.rxDEVICES, Kanal, new byte[] { (byte)(pocetPripojenychPeriferii * pozice), pocetPripojenychPeriferii });

                if (res == null || res.Length != 8 * pocetPripojenychPeriferii)
                {
                    continue;
                }
                var periferie = new cPeriferie();

                for (int index = 0; index < pocetPripojenychPeriferii; index++)
                {
                    // Entry layout: byte 0 type, byte 1 Com, bytes 2-3 VyrCislo, byte 4 GprsKanal,
                    // bytes 5-7 type-specific.
                    var position = index * 8;

                    // Entries with a type byte of 0 or above 4 are skipped and do not advance
                    // offset.
                    if (res[position] >= 1 && res[position] <= (int)enmTypPeriferie.MEg70)
                    {
                        Int32 offset202 = 0;

                        // Up to three tries, and a reply counts only if it is exactly 5 bytes.
                        // Bytes 2 to 4 plus a zero high byte form the value; on a little-endian
                        // machine 0x10, 0x27, 0x00 gives 10000. If every try fails, offset202
                        // stays 0.
                        for (int pokus = 0; pokus < 3; pokus++)
                        {
                            byte[] result = SendDevCommand((Int16)MEgA_Comm.MEgCmd.rEXT, Kanal, new byte[] { offset, 5 });
                            if (result != null && result.Length == 5)
                            {
                                byte[] buff = new byte[] { result[2], result[3], result[4], 0x00 };
                                offset202 = BitConverter.ToInt32(buff, 0);
                                break;
                            }
                        }

                        // Advanced whether or not rEXT answered, so each later entry keeps its own
                        // index.
                        offset++;

                        periferie.Typ = (enmTypPeriferie)res[position];
                        // The range check admits only 1 to 4, and each has a case, so the default
                        // branch cannot be reached with the current enum values.
                        switch (periferie.Typ)
                        {
                            case enmTypPeriferie.IZP:
                                var izpParam = new cIzpParam();
                                izpParam.Com = res[position + 1];
                                izpParam.VyrCislo = BitConverter.ToUInt16(res, position + 2);
                                izpParam.GprsKanal = res[position + 4];
                                izpParam.KlidovyStav = res[position + 5];
                                izpParam.NulovaciVystup = res[position + 6];
                                //extension
                                izpParam.ExtensionOffset = offset202;


                                // IZP entries are parsed, but unlike the other types they are not
                                // passed to FillDataFromPeriferie.
                                periferie.Periferie = izpParam;

                                break;
                            case enmTypPeriferie.MEg61:
                                var mEg61Param = new cMEg61Param();
                                mEg61Param.Com = res[position + 1];
                                mEg61Param.VyrCislo = BitConverter.ToUInt16(res, position + 2);
                                mEg61Param.GprsKanal = res[position + 4];
                                mEg61Param.KlidovyStav = res[position + 5];
                                mEg61Param.StavoveBity = res[position + 6];
                                //extension
                                mEg61Param.ExtensionOffset = offset202;


                                periferie.Periferie = mEg61Param;
                                // Adds a cPristroj to this cKanal for the serial number and
                                // extension offset just read.
                                if (!FillDataFromPeriferie(Kanal, mEg61Param.VyrCislo, mEg61Param.ExtensionOffset))
                                    Log.Write(Log.enmMessageType.Warning, string.Format("[{0}] je definován v 202, ale není v konfiguraci programu.", mEg61Param.VyrCislo), Log.enmLevel.None);

                                break;
                            case enmTypPeriferie.MEg40:
                                var mEg40Param = new cMEg40Param();
                                mEg40Param.Com = res[position + 1];
                                mEg40Param.VyrCislo = BitConverter.ToUInt16(res, position + 2);
                                mEg40Param.GprsKanal = res[position + 4];
                                mEg40Param.OdchylkaU = res[position + 5];
                                mEg40Param.OdchylkaI = res[position + 6];
                                mEg40Param.Cas = res[position + 7];
                                //extension
                                mEg40Param.ExtensionOffset = offset202;

                                periferie.Periferie = mEg40Param;

                                if (!FillDataFromPeriferie(Kanal, mEg40Param.VyrCislo, mEg40Param.ExtensionOffset))
                                    Log.Write(Log.enmMessageType.Warning, string.Format("[{0}] je definován v 202, ale není v konfiguraci programu.", mEg40Param.VyrCislo), Log.enmLevel.None);


                                break;
                            case enmTypPeriferie.MEg70:
                                var mEg70Param = new cMEg70Param();
                                mEg70Param.Com = res[position + 1];
                                mEg70Param.VyrCislo = BitConverter.ToUInt16(res, position + 2);
                                mEg70Param.GprsKanal = res[position + 4];
                                mEg70Param.OdchylkaU = res[position + 5];
                                mEg70Param.OdchylkaI = res[position + 6];
                                mEg70Param.Cas = res[position + 7];
                                //extension
                                mEg70Param.ExtensionOffset = offset202;

                                periferie.Periferie = mEg70Param;

                                if (!FillDataFromPeriferie(Kanal, mEg70Param.VyrCislo, mEg70Param.ExtensionOffset))
                                    Log.Write(Log.enmMessageType.Warning, string.Format("[{0}] je definován v 202, ale není v konfiguraci programu.", mEg70Param.VyrCislo), Log.enmLevel.None);

                                break;
                            default:
                                throw (new Exception("Unknown periferie type"));
                        }
                    }
                }
            }
            // Set even when every page was skipped, so this cKanal is not queried again.
            Kanal.IsConfigFilled = true;
        }
        /// <summary>
        /// Appends one cPristroj holding a single cBlok (Faze 1) to Kanal.Pristroje, and returns
        /// true on every path. Device names are numbered across all cKanal: with 3 devices already
        /// present, the new one is "Device_4". Duplicate serial numbers get separate cPristroj
        /// entries.
        /// </summary>
        static bool FillDataFromPeriferie(cKanal Kanal, Int32 VyrCislo, Int32 Offset202)
        {
            //nalezeni pristroje
            var pristroje = from k in m_Kanaly
                            from p in k.Pristroje
                            select p;


            var blok = new cBlok()
            {
                VyrCislo = VyrCislo,
                Offset202 = Offset202,
                Faze = 1
            };

            var dev = new cPristroj()
            {
                Nazev = "Device_" + (pristroje.Count() + 1)
            };
            dev.Bloky.Add(blok);

            Kanal.Pristroje.Add(dev);

            return true;


        }
        /// <summary>
        /// Unicast form, addressed to Kanal.Adresa104.
        /// </summary>
        static byte[] SendDevCommand(Int16 Prikaz, cKanal Kanal, byte[] rawData)
        {
            return SendDevCommand(Prikaz, Kanal, rawData, false);
        }
        /// <summary>
        /// Sends one encoded command and waits for its reply, retrying while no reply arrives, up
        /// to MEgA_Comm.MEgA_Comm_Retry times. Returns the decoded reply, or null on no connection,
        /// a zero MasterID, a native send error or exhausted retries. Calls must not overlap,
        /// because m_OnRecvData and m_SendDevEvent are shared.
        /// </summary>
        static byte[] SendDevCommand(Int16 Prikaz, cKanal Kanal, byte[] rawData, bool Broadcast)
        {
            // The broadcast value 0xFFFF becomes -1 as a short; an Adresa104 above 32767 also
            // turns negative but keeps the same 16 bits.
            Int16 adr = (short)(Broadcast ? 0xFFFF : Kanal.Adresa104);

            rawData = MEgA_Comm.P202Encode(0, Prikaz, rawData);
            // Create a pointer to our byte array
            IntPtr PtrData = Marshal.AllocHGlobal(rawData.Length);

            try
            {
                // The encoded bytes are copied once into unmanaged memory and reused for every
                // retry; finally frees the buffer on every exit, early returns included.
                Marshal.Copy(rawData, 0, PtrData, rawData.Length);

                int i;
                for (i = 0; i < MEgA_Comm.MEgA_Comm_Retry; i++)
                {
                    // Cleared before each send so that data left over from an earlier command
                    // cannot be taken as this reply.
                    m_OnRecvData = null;

                    if (!Kanal.IsConnected)
                    {
                        Log.Write(Log.enmMessageType.Error, string.Format("Není spojení"), Log.enmLevel.None);
                        return null;
                    }

                    // A TcpServer cKanal gets a MasterID only from OnConnect, so it cannot send
                    // before a connection has been reported.
                    if (Kanal.MasterID == 0)
                    {
                        return null;
                    }
                    //not sending may be caused by external transmission thread
                    //send must not follow recv callback call (called from database) - wait 10ms for connection thread
                    Thread.Sleep(10);

                    // Resetting before the send drops any signal left by an earlier callback, so
                    // WaitOne waits for this command's outcome.
                    m_SendDevEvent.Reset();
                    int resultSendCommand = DllWrapper.SendDevCommand(Kanal.StationID, Kanal.MasterID, adr, 0, PtrData, rawData.Length, m_CallBackRecvData);
                    if (resultSendCommand != DllWrapper.cresOK)
                    {
                        Log.Write(Log.enmMessageType.Error, string.Format("SendDevCommand()-error {0}", resultSendCommand), Log.enmLevel.None);
                        return null;
                    }

                    // Waits with no timeout. OnRecvData sets the event on both data and errors,
                    // and OnConnect sets it on a disconnect.
                    m_SendDevEvent.WaitOne();

                    // After an error callback or a disconnect, m_OnRecvData is still null and the
                    // loop retries; after a disconnect, the next pass sees IsConnected false and
                    // returns null.
                    if (m_OnRecvData == null)
                        continue;

                    break;

                }
                // i reaches the retry count only when no attempt produced data.
                if (i >= MEgA_Comm.MEgA_Comm_Retry)
                {
                    Log.Write(Log.enmMessageType.Error, string.Format("Žádná data během {0} opakování", MEgA_Comm.MEgA_Comm_Retry), Log.enmLevel.None);
                    return null;
                }

            }
            finally // ensure the memory pointer is untied and clean, irrespective of any errors
            {
                // Release previously allocated unmanaged memory
                Marshal.FreeHGlobal(PtrData);
            }

            // An empty reply of length 0 is a non-null array and is passed on to P202Decode.
            return MEgA_Comm.P202Decode(m_OnRecvData);
        }

        /// <summary>
        /// Finds a cKanal holding a cBlok with this VyrCislo and sends a unicast command there,
        /// returning null when no cBlok matches. When several match, only the first in list order
        /// is used.
        /// </summary>
        public static byte[] SendDevCommand(Int16 Prikaz, Int32 VyrCislo, byte[] rawData)
        {
            var pristroje = from k in m_Kanaly
                            from p in k.Pristroje
                            from b in p.Bloky
                            where b.VyrCislo == VyrCislo
                            select k;
            if (pristroje.Count() == 0)
            {
                return null;
            }

            foreach (var k in pristroje)
            {
                return SendDevCommand(Prikaz, k, rawData, false);
            }

            return null;
        }
        #endregion

        #region IEC104
        //vlastni dll
        static int OnConnect(UInt32 StationID, UInt32 MasterID, ref DllWrapper.sockaddr_in Ip, bool Connect)
        {
            // Called by the native library when a connection opens or closes. Every cKanal whose
            // IPAdresa equals the reported address gets the flag and both IDs; an address that
            // matches no cKanal changes nothing.
            try
            {
                // Rebuilds the IPv4 address byte by byte from sin_addr, in the order the bytes lie
                // in memory.
                IPAddress ip = new IPAddress(new byte[] { Ip.sin_addr.S_un_b.s_b1, Ip.sin_addr.S_un_b.s_b2, Ip.sin_addr.S_un_b.s_b3, Ip.sin_addr.S_un_b.s_b4 });
                Log.Write(Log.enmMessageType.Info, string.Format("OnConnect({0},{1}) - serverID={2} clientId={3}", ip.ToString(), Connect, StationID, MasterID), Log.enmLevel.None);
                if (m_Kanaly != null)
                {
                    var kanaly = from p in m_Kanaly
                                 where p.IPAdresa.Equals(ip)
                                 select p;
                    foreach (var k in kanaly)
                    {
                        k.IsConnected = Connect;
                        k.MasterID = MasterID;
                        k.StationID = StationID;
                    }
                    // Wakes a SendDevCommand blocked in WaitOne. m_OnRecvData stays null, so that
                    // call retries and then returns null because IsConnected is false.
                    if (!Connect)
                    {
                        m_SendDevEvent.Set();
                    }
                }
                else
                {
                    // Reached only when m_Kanaly is null, which happens only if Init(list) was
                    // given null.
                    Log.Write(Log.enmMessageType.Warning, string.Format("Klient {0} není definován v konfiguraci", ip.ToString()), Log.enmLevel.None);
                }

                return DllWrapper.cresOK;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Handles ASDUs pushed by the native library while holding zamek. Causes cot_IV and
        /// cot_RQTG are accepted, as is any cause with the TEST bit set; any other is logged and
        /// acknowledged with cresOK. Returns 1 if handling throws.
        /// </summary>
        static int OnRecvASDU(UInt32 StationID, UInt32 MasterID, DllWrapper.srcInfObj DataASDU)
        {
            lock (zamek)
            {
                try
                {
                    if (DataASDU.Cause != MEgA_Comm.cot_IV && DataASDU.Cause != MEgA_Comm.cot_RQTG && ((DataASDU.Cause & MEgA_Comm.TEST) == 0))
                    {
                        Log.Write(Log.enmMessageType.Error, "neplatny cause " + DataASDU.Cause, Log.enmLevel.None);
                        return DllWrapper.cresOK;
                    }
                    if (DataASDU.Cause == MEgA_Comm.cot_IV)//inrogate
                    {
                        float value = 0;

                        // M_ME_NC_1 and M_ME_TF_1 carry short floating-point values, so FVal is
                        // read; every other type reads the same four bytes as the Int32 Value,
                        // converted to float.
                        if (DataASDU.TypeInfObj == MEgA_Comm.M_ME_NC_1 || DataASDU.TypeInfObj == MEgA_Comm.M_ME_TF_1)//aktu8 namereny hodnoty sdilene
                        {
                            value = DataASDU.union.FVal;
                        }
                        else
                        {
                            value = DataASDU.union.Value;
                        }
                        // Splits the address into a multiple of 256 and a remainder: 4611 (0x1203)
                        // gives 4608 and 3.
                        UInt32 InfoObAdres204 = DataASDU.ObjectAddr / 256 * 256;
                        UInt32 FazeParam = DataASDU.ObjectAddr % 256;

                    }
                    else if (DataASDU.Cause == MEgA_Comm.cot_RQTG)
                    {

                    }
                    else //error
                    {
                        // Reached only for causes with the TEST bit set other than cot_IV and
                        // cot_RQTG. Four specific cause values get their own error message, and
                        // any other gets a warning.
                        if (DataASDU.Cause == MEgA_Comm.cot_NOTYPEID)
                            Log.Write(Log.enmMessageType.Error, "neplatna pricina " + DataASDU.Cause, Log.enmLevel.None);
                        else if (DataASDU.Cause == MEgA_Comm.cot_NOCOMMADDR)
                            Log.Write(Log.enmMessageType.Error, "neplatna adresa " + DataASDU.CommonAddr, Log.enmLevel.None);
                        else if (DataASDU.Cause == MEgA_Comm.cot_NOSTYPEID)
                            Log.Write(Log.enmMessageType.Error, "neplatny IO:ObjectAddr " + DataASDU.ObjectAddr, Log.enmLevel.None);
                        else if (DataASDU.Cause == MEgA_Comm.cot_NODATAREC)
                            Log.Write(Log.enmMessageType.Error, "pozadovana data nebyla pristrojem vracena", Log.enmLevel.None);
                        else
                            Log.Write(Log.enmMessageType.Warning, "Cause " + DataASDU.Cause, Log.enmLevel.None);

                    }

                    return DllWrapper.cresOK;
                }
                catch (Exception ex)
                {
                    Log.Write(Log.enmMessageType.Error, ex.StackTrace, Log.enmLevel.None);
                    return 1;
                }
            }
        }
        /// <summary>
        /// Native reply callback for SendDevCommand. A negative LenOrErr is an error code that is
        /// only logged, leaving m_OnRecvData null. Zero or more is the number of bytes at Data,
        /// which are copied into m_OnRecvData. The finally block sets m_SendDevEvent in every case
        /// so the waiting sender wakes.
        /// </summary>
        static int OnRecvData(UInt32 StationID, UInt32 MasterID, IntPtr Data, int LenOrErr)
        {
            try
            {
                if (LenOrErr < DllWrapper.cresOK)
                {
                    string info = "";
                    // cedt_Timeout and two literal codes get fixed texts, and any other code is
                    // logged with its number.
                    switch (LenOrErr)
                    {
                        case DllWrapper.cedt_Timeout: info = "Timeout"; break;
                        case -1110: info = "Nespravna adresa 104"; break;
                        case -1113: info = "Zarizeni neodpovedelo do TMO 202-ce"; break;
                        default: info = string.Format("OnRecvData() error: {0}", LenOrErr); break;
                    }
                    Log.Write(Log.enmMessageType.Error, info, Log.enmLevel.None);
                }
                else
                {
                    m_OnRecvData = new byte[LenOrErr];

                    for (int i = 0; i < m_OnRecvData.Length; i++)
                    {
                        // Marshal.SizeOf(typeof(byte)) is 1, so the offset read is simply i.
                        m_OnRecvData[i] = Marshal.ReadByte(Data, i * Marshal.SizeOf(typeof(byte)));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(Log.enmMessageType.Error, ex.StackTrace, Log.enmLevel.None);
            }
            finally
            {
                m_SendDevEvent.Set();
            }

            return DllWrapper.cresOK;
        }

        #endregion

        #region DLLWrapper

        /// <summary>
        /// P/Invoke declarations, result and parameter codes, and marshalling structs for
        /// P60870-5-104.dll.
        /// </summary>
        static class DllWrapper
        {
            #region konstanty z P104.h

            // Create Result
            //
            public const int cresOK = 0;                           // OK
            /// <summary>
            /// Of the result codes, the outer class compares only against cresOK, which is public.
            /// </summary>
            private const int cresUnknownError = -1;                 // UnknownError

            private const int cresMEg202CreateErr = 1;               // Err. creating MEg202 object
            private const int cresMEg202BindErr = 2;                 // Err. binding  MEg202 object
            private const int cresMEg202ListenErr = 3;               // Err. Listening MEg202 object
            private const int cresMEg202SendErr = 4;                 // Err. Sending data
            private const int cresTimerCreateErr = 5;                // Err. timer creation

            private const int cresAlreadyStarted = 6;                // Client or Server are already started
            private const int cresThreadCreateErr = 7;               // Err. thread creation 
            private const int cresInvalidClient = 8;

            private const int cresMEg202RecvErr = 9;                 // Err. receiving data
            private const int cresServerNotStarted = 10;             // Server is not started
            private const int cresMEg202RecvTimeout = 11;            // Timeout when receiving data

            private const int cresUnknownParameter = 12;
            private const int cresInvalidParamValue = 13;

            private const int cresClientObjStopError = 14;           // Err. Stopping clien object

            private const int cresUserInterrupt = 15;                // Operation Interrupted by user
            private const int cresClientInterrupt = 16;              // Operation interrupted by client
            private const int cresCreaSynchObjFailed = 17;           // Err. creating synchronize object (semaphore)

            private const int cresCltNotFrWThread = 21;

            private const int cres_InvalidObjectID = 24;
            private const int cres_InternalErrorBadPar = 25;         // Internal error. Pointer to NULL. Bad par
            private const int cres_NotImplemented = 26;              // Requested function is not implemented
            private const int cres_FileTransAlreadyAct = 27;         // File transfer in progress
            private const int cres_DataTooLong = 28;                 // Length of data exceeded kChunkSize
            private const int cres_CallbackFuncErr = 29;			// Client returns error from callback
            private const int cres_MemAllocError = 30;

            //104
            private const int cres_P104_WrongFrame = 101;            // Wrong frame received
            private const int cres_P104_WrongLength = 102;           // Received packet longer/shorter then declared
            private const int cres_P104_WrongFormat = 103;           // Received packet with no sense
            private const int cres_P104_WrongPacketNumber = 104;     // Invalid packet number
            private const int cres_P104_ConTimeout = 105;            // Connection timeout

            //A101 - errors
            private const int cres_A101_NeplatnyIndex = 111;
            private const int cres_A101_CreErrDiffTypes = 112;           // ASDUs have different Types of sing. information            
            private const int cres_A101_CreErrDiffCause = 113;           // ASDUs have different causes of transmission              
            private const int cres_A101_CreErrDiffOrig = 114;            // ASDUs have different originators               
            private const int cres_A101_CreErrDiffCommAddr = 115;        // ASDUs have different addresses                
            private const int cres_A101_CreErrBadInfObjAddr = 116;       // ASDUs have bad InfObj address               
            private const int cres_A101_TooSmallBuffer = 117;            // Received ASDU overflow buffer 
            private const int cres_A101_Only1IOForThisType = 118;        // Bad count of IO (>1)
            private const int cres_A101_InvalidPacketLength = 119;       // Data in a packet are longer then declared by Length element 
            private const int cres_A101_InvalidInfObjType = 120;         // Invalid information object type

            private const int cresDLLAlreadyLoaded = 200;
            private const int cresDLLLoadError = 201;                // DLL loading error

            private const int cresInvalidDLL = 202;                  // This DLL has bad format
            private const int cresInvalidDLLVersion = 203;           // This DLL has bad format
            private const int cresInvalidFunctions = 204;            // DLL not contains all functions

            // Parameters flag  
            //
            public const int cparServerPort = 2;                       //  Server(Client connect) port
            private const int cparTimeReconnect = 3;                      //  Time of reconnecting


            //  Next parameters are corresponds to DIN IEC 60870-5-104 standard
            //  
            private const int cparTime0 = 11;                             // Socket timeout in seconds
            /// <summary>
            /// cparTime1 to cparTime3 are public because CreateServer and CreateClient set them.
            /// </summary>
            public const int cparTime1 = 12;
            public const int cparTime2 = 13;

            public const int cparTime3 = 14;                             // Time out value for sending 'test frame' for idle connection.

            //  Next parameters are defines maximum number of unacknowledged I-frames
            //
            private const int cpar_k = 15;
            private const int cpar_w = 16;

            public const int cpar_MaxAPDULen = 17;

            //  Err. during file transfer
            //
            private const int cedt_UnknownError = -1;                // Unknow error
            private const int cedt_ControlMsgErr = -2;               // Error control message <> 0
            private const int cedt_FileNotReady = -3;                // File not ready
            private const int cedt_NotEnoughMemory = -4;             // Not enough memory
            private const int cedt_SendError = -5;                   // Error sending data
            private const int cedt_InvalidLength = -6;               // Length <> sum of sections longths
            private const int cedt_InvalidCheckSum = -7;             // Checksum Error
            private const int cedt_InvalidMsgLogic = -8;             // Failed msg logic
            private const int cedt_BadFileNum = -9;                  // Bad file number
            private const int cedt_BadSectionNum = -10;               //Bad section number
            private const int cedt_RequestRejected = -11;             //
            /// <summary>
            /// Public because the switch in OnRecvData names it.
            /// </summary>
            public const int cedt_Timeout = -12;              //
            private const int cedt_DataTooLong = -13;             // Length of data exceeded kChunkSize
            private const int cedt_EndDeviceNotAns = -14;				// 202
            private const int cedt_NegAck = -15;

            private const int cedt_BadCauseStart = -1000;
            private const int cedt_BadCauseEnd = -1255;

            #endregion

            /// <summary>
            /// Serves both as the DllImport library name and as the file Init() checks for, so the
            /// two always agree.
            /// </summary>
            public const string P104LIBRARYNAME = "P60870-5-104.dll";

            /// <summary>
            /// Checked in LoadP104DLL: the top 16 bits of the reported version must equal those of
            /// this constant, and the low 48 bits may vary.
            /// </summary>
            const Int64 P104DLLVERSION = 0x0002000000000000;
            // DLL Functions

            [DllImport(P104LIBRARYNAME, EntryPoint = "GetDLLVersion")]
            static extern Int64 GetDLLVersion();

            /// <summary>
            /// CreateMaster and CreateStation return a device ID, with 0 meaning failure, as
            /// CreateClient and CreateServer check.
            /// </summary>
            [DllImport(P104LIBRARYNAME, EntryPoint = "CreateMaster")]
            public static extern UInt32 CreateMaster();

            [DllImport(P104LIBRARYNAME, EntryPoint = "CreateStation")]
            public static extern UInt32 CreateStation();

            [DllImport(P104LIBRARYNAME, EntryPoint = "DisposeAllDevices")]
            public static extern int DisposeAllDevices();

            [DllImport(P104LIBRARYNAME, EntryPoint = "DisposeDevice")]
            public static extern int DisposeDevice(UInt32 DeviceID);

            [DllImport(P104LIBRARYNAME, EntryPoint = "IsDeviceStarted")]
            public static extern int IsDeviceStarted(UInt32 DeviceID, out Boolean Started);

            [DllImport(P104LIBRARYNAME, EntryPoint = "ReceiveDataFile")]
            public static extern int ReceiveDataFile(
                UInt32 StationID,				// id Stanice/Mastera
                UInt32 MasterID,					// id pripojeneho klienta (id >= 100) poslani na vsechny
                short CommonAddr,
                UInt32 InfObjAdr,				// adresa objektu     
                short FileNumber,				// Cislo souboru
                CallBackRecvData fceRecvFile,					// Callback funkce pro příjem dat
                CallBackProgress fceProgress);              // Callback funkce pro informaci o progresu přenosu

            [DllImport(P104LIBRARYNAME, EntryPoint = "SendDevCommand")]
            public static extern int SendDevCommand(
                UInt32 StationID,				// Id stanice/Masteru
                UInt32 MasterID,					// Id Mastera. Je-li 0, data jsou vyslana vsem pripojenym klientum
                short CommonAdr,				// Adresa ASDU v IEC 104 PDU
                UInt32 InfObjAddr,				// Adresa objektu  v IEC 104 PDU
                IntPtr Data,					// Ukazatel na data prikazu
                int DataLen,				// Delka dat v Data
                CallBackRecvData fceRecvData);

            [DllImport(P104LIBRARYNAME, EntryPoint = "SendASDU")]
            public static extern int SendASDU(
                UInt32 StationID,				// Id stanice/Masteru
                UInt32 MasterID,					// Id Mastera. Je-li 0, data jsou vyslana vsem pripojenym klientum
                ref srcInfObj DataInfObj,		// Pole informacních objektu
                UInt32 InfObjCount,				// Pocet informacních objektu v poli
                Int32 Option);

            [DllImport(P104LIBRARYNAME, EntryPoint = "SetParameter")]
            public static extern int SetParameter(UInt32 MaStaID, int Param, int Value);

            [DllImport(P104LIBRARYNAME, EntryPoint = "StartDevice")]
            public static extern int StartDevice(UInt32 DeviceID, in_addr IpAdresa, CallBackConnect fceConnect, CallBackRecvASDU fceRecvASDU);

            [DllImport(P104LIBRARYNAME, EntryPoint = "StopDevice")]
            public static extern int StopDevice(UInt32 DeviceID);

            [DllImport(P104LIBRARYNAME, EntryPoint = "StopClient")]
            public static extern int StopClient(UInt32 StationID, UInt32 ClientID);

            /// <summary>
            /// A flag, not a library handle; LoadP104DLL sets it to 1 after a successful version
            /// check.
            /// </summary>
            static int LibP104 = 0;

            /// <summary>
            /// The call to GetDLLVersion is also where the runtime first loads the DLL, so a
            /// missing file or entry point throws and yields cresUnknownError. After one success,
            /// later calls return cresDLLAlreadyLoaded.
            /// </summary>
            public static int LoadP104DLL()
            {
                try
                {
                    if (LibP104 != 0)
                        return cresDLLAlreadyLoaded;

                    Int64 v = GetDLLVersion();
                    // ~0x0000FFFFFFFFFFFF is 0xFFFF000000000000, which keeps the top 16 bits. For
                    // example, 0x0002000100000000 passes and 0x0003000000000000 fails.
                    if ((v < P104DLLVERSION) || ((v & (~0x0000FFFFFFFFFFFF)) != P104DLLVERSION))
                    {
                        return cresInvalidDLLVersion;
                    }
                    LibP104 = 1;
                    return cresOK;
                }
                catch
                {
                    return cresUnknownError;
                }
            }

            public static bool P104DLLLoaded()
            {
                return LibP104 != 0;
            }

            #region Convert DateTime and Ttimeb64
            //Pro převod datetime s časovou zónou do C++ se musí zavolat tahle metoda
            public static Ttimeb64 DateTimeToCTime(System.DateTime dt)
            {
                // Produces whole seconds since 1970-01-01 UTC: 621355968000000000 is the tick
                // count of that moment, and 10,000,000 ticks make a second. For example,
                // 1970-01-01 00:01:00.500 UTC gives 60; the half second is lost to integer
                // division and MiliTm is 0.
                Ttimeb64 result;
                result = new Ttimeb64();
                // ToUniversalTime treats a DateTime of kind Unspecified as local time.
                DateTime utc = dt.ToUniversalTime();

                long WinToUnix = (utc.Ticks - 621355968000000000L) / 10000000;
                result.Time = WinToUnix;
                result.MiliTm = 0;
                result.Timezone = 0; //0, protoze prevod uz v dobe dt provedou ostatni casti programu
                result.DstFlag = 0;

                return result;
            }
            /// <summary>
            /// The reverse conversion: Time seconds plus MiliTm milliseconds after the epoch, then
            /// converted to local time.
            /// </summary>
            public static DateTime CTimeToDateTime(Ttimeb64 dt)
            {
                //datum se to které vrací tahle funkce má převést do časové zóny aktuálního počítače
                //&ct->time    (time_t *) pointer na cas    
                //time_t
                //doba ktera uplynula od 00:00h UTC 1. ledna 1970
                //pokus vratit cas ktery bude v case stanice

                //na vstupu je sekunda co uplynula od 1.1.1970
                //časová zóna není nastavena

                DateTime result = new DateTime(1970, 1, 1, 0, 0, 0);
                // The epoch value has kind Unspecified, which ToLocalTime treats as UTC; Time 0
                // becomes 01:00 on a machine in a UTC+1 zone.
                result = result.AddSeconds(dt.Time).AddMilliseconds(dt.MiliTm);
                return result.ToLocalTime();
            }


            #endregion

            /// <summary>
            /// Overlays the four address bytes, the two 16-bit words and one UInt32 at offset 0, in
            /// the layout of the Winsock in_addr union.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct in_addr
            {
                [FieldOffset(0)]
                public srcBytes S_un_b;
                [FieldOffset(0)]
                public srcWords S_un_w;
                [FieldOffset(0)]
                public UInt32 S_addr;

                /// <summary>
                /// GetAddressBytes returns 4 bytes for IPv4 and 16 for IPv6, and only the first
                /// four are used.
                /// </summary>
                public in_addr(IPAddress address)
                    : this(address.GetAddressBytes())
                {
                }

                public in_addr(byte[] address)
                {
                    // Every field must be assigned before a struct constructor ends. All the
                    // writes land in the same four bytes, and the byte writes come last.
                    S_un_w = new srcWords();
                    S_addr = (UInt32)BitConverter.ToInt32(address, 0);
                    S_un_b.s_b1 = address[0];
                    S_un_b.s_b2 = address[1];
                    S_un_b.s_b3 = address[2];
                    S_un_b.s_b4 = address[3];
                }

                public struct srcBytes
                {
                    public byte s_b1;
                    public byte s_b2;
                    public byte s_b3;
                    public byte s_b4;
                }

                public struct srcWords
                {
                    public UInt16 s_w1;
                    public UInt16 s_w2;
                }
            }

            /// <summary>
            /// Signatures of the native callbacks; the instances handed to native code are held in
            /// static fields of cMEg202.
            /// </summary>
            public delegate int CallBackConnect(UInt32 StationID, UInt32 MasterID, ref sockaddr_in IPEndPoint, bool Connect);
            public delegate int CallBackProgress(UInt32 StationID, UInt32 MasterID, int Actual, int Total);
            public delegate int CallBackRecvASDU(UInt32 StationID, UInt32 MasterID, srcInfObj DataASDU);
            public delegate int CallBackRecvData(UInt32 StationID, UInt32 MasterID, IntPtr Data, int LenOrErr);

            /// <summary>
            /// Seconds since 1970 plus milliseconds, a zone and a DST flag; DateTimeToCTime sets
            /// the last three to 0.
            /// </summary>
            public struct Ttimeb64
            {
                public Int64 Time;
                public UInt16 MiliTm;
                public sbyte Timezone;
                public sbyte DstFlag;
            }

            /// <summary>
            /// Received by reference in OnConnect, where only sin_addr is read.
            /// </summary>
            public struct sockaddr_in
            {
                public UInt16 sin_family;
                public UInt16 sin_port;
                public in_addr sin_addr;
            }

            /// <summary>
            /// One information object as exchanged with the native library; OnRecvASDU reads Cause,
            /// TypeInfObj, CommonAddr, ObjectAddr and union.
            /// </summary>
            public struct srcInfObj
            {
                public Int32 Idx;
                public byte TypeInfObj;
                public byte Cause;
                public byte Originator;
                public UInt16 CommonAddr;
                public UInt32 ObjectAddr;
                public srcRawData Data;
                public byte Qualifier;
                public byte TimeStatus;
                public Ttimeb64 Time;
                public srcUnion union;

                public struct srcFileInfo
                {
                    public Int16 FileNum;
                    public byte SectionNum;
                    public Int32 Length;
                    public IntPtr Data;
                    public byte Checksum;
                }

                public struct srcRawData
                {
                    public IntPtr Data;
                    public byte Length;
                }

                /// <summary>
                /// All four members start at offset 0, so Value and FVal are two readings of the
                /// same four bytes, and TypeInfObj decides which applies.
                /// </summary>
                [StructLayout(LayoutKind.Explicit)]
                public struct srcUnion
                {
                    [FieldOffset(0)]
                    public Int32 Value;
                    [FieldOffset(0)]
                    public float FVal;
                    [FieldOffset(0)]
                    public srcFileInfo FileInfo;
                    [FieldOffset(0)]
                    public srcRawData Data137;
                }
            }
        }
    }

    #endregion
}
