using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Net.NetworkInformation;
using System.Management;

namespace CaldaRex
{
    public class Common
    {
        #region PUBLIC STATIC

        public static string OdstranDiakritiku(string Text)
        {
            byte[] bytes = System.Text.Encoding.GetEncoding("ISO-8859-5").GetBytes(Text);
            return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// Nastaví příslušný flag v poli flag
        /// </summary>
        public static void BitSet(ref int Flags, byte offset)
        {
            // C# masks an int shift count to its low 5 bits, so offset 32 acts like 0.
            int _bitValue = 1 << offset;
            Flags = (Flags | _bitValue);
        }

        /// <summary>
        /// Vynuluje příslušný flag v poli flag
        /// </summary>
        public static void BitReset(ref int Flags, byte offset)
        {
            int _bitValue = 1 << offset;
            Flags = (Flags & ~_bitValue);
        }

        /// <summary>
        /// test bitů v parametru data
        /// </summary>
        public static bool IsBitSet<T>(T data, byte bit, bool flag)
        {
            double _bit = Math.Pow(2.0d, bit);
            // With flag true, bit is used as the mask itself instead of a bit index. For bit = 3
            // the mask is 3 (bits 0 and 1 must both be set), not 8.
            if (flag) _bit = bit;

            if (data.GetType().Equals(typeof(byte)))
            {
                byte _data = (byte)Convert.ChangeType(data, typeof(byte), null);
                return (_data & (byte)_bit) == (byte)_bit;
            }
            else if (data.GetType().Equals(typeof(int)))
            {
                int _data = (int)Convert.ChangeType(data, typeof(int), null);
                return ((_data & (int)_bit) == (int)_bit);
            }
            else if (data.GetType().Equals(typeof(uint)))
            {
                uint _data = (uint)Convert.ChangeType(data, typeof(uint), null);
                return ((_data & (uint)_bit) == (uint)_bit);
            }
            // Types other than byte, int and uint give false. The check uses the runtime type, so
            // short or long data always returns false.
            return false;
        }

        /// <summary>
        /// Vrací aktuální cestu programu
        /// </summary>
        public static String GetActualDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Vrací aktuální verzi programu
        /// </summary>
        public static String Verze()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                   Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();
        }

        /// <summary>
        /// Claculate ISO week number from date
        /// </summary>
        public static int IsoWeek(DateTime date)
        {
            int year;
            return IsoWeek(date, out year);
        }

        /// <summary>
        /// Calculate ISO week number, year is Return ed out
        /// ISO 8601: Časový týden je obvykle definován v transakčním systému tak, že týden začíná v pondělí a končí v neděli, tedy v pořadí od 1 do 7, kde 1 (pondělí) je prvním dnem týdne a 7 (neděle) je posledním dnem týdne. Neděle by však v dřívějších verzích této normy měla pořadí 0, protože se uvažuje i 0. den v týdnu.
        /// 
        /// Zdroj: https://cs.wikipedia.org/wiki/ISO_8601
        /// </summary>
        public static int IsoWeek(DateTime date, out int year)
        {
            DateTime FirstMonday = date.AddDays(-date.Day + 1).AddMonths(-date.Month + 1);
            DateTime LastMonday = FirstMonday.AddYears(1).AddDays(-1);
            int[] add2monday = new int[] { 6, 7, 8, 9, 10, 4, 5 };

            // FirstMonday holds 1 January of the date's year, and add2monday is indexed by
            // DayOfWeek with Sunday as 0. If 1 January is a Thursday, days = 0 + 9 = 9 and week =
            // 1. If it is a Friday, days = 0 + 4 = 4 and week = 0. So 1 January counts as week 1
            // only when it falls Monday to Thursday.
            int days = date.Subtract(FirstMonday).Days + add2monday[(int)FirstMonday.DayOfWeek];
            int week = days / 7;
            year = date.Year;
            switch (week)
            {
                case 0:
                    // Week 0 belongs to the previous year, so the week is recomputed for 31
                    // December of that year, and the out year becomes that year.
                    return IsoWeek(FirstMonday.AddDays(-1), out year);          // return week for last week in previent year
                case 53:
                    {
                        // LastMonday holds 31 December. Week 53 is kept only when that day is
                        // Thursday or later in the Sunday-first DayOfWeek order; otherwise the
                        // date is reported as week 1 of the next year.
                        if (LastMonday.DayOfWeek < DayOfWeek.Thursday)          // if last week in year is not complete
                        {
                            year++;
                            return 1;
                        }
                        else
                        {
                            return week;
                        }
                    }
                default:
                    return week;
            }
        }

        /// <summary>
        /// Vrací počet týdnů v roce dle ISO 8601:
        /// ISO 8601: Časový týden je obvykle definován v transakčním systému tak, že týden začíná v pondělí a končí v neděli, tedy v pořadí od 1 do 7, kde 1 (pondělí) je prvním dnem týdne a 7 (neděle) je posledním dnem týdne. Neděle by však v dřívějších verzích této normy měla pořadí 0, protože se uvažuje i 0. den v týdnu.
        /// 
        /// Zdroj: https://cs.wikipedia.org/wiki/ISO_8601
        /// </summary>
        public static int WeeksInYear(int year)
        {
            // 28. prosinec leží vždy v posledním týdnu roku
            return IsoWeek(new DateTime(year, 12, 28), out year);
        }

        public static float GetPerc(float val, float val100, int precision)
        {
            // Float division by zero val100 gives Infinity or NaN, not an exception. For 1 of 3
            // with precision 2 the result is 33.33.
            return (float)Math.Round((val / val100) * 100f, precision);
        }

        /// <summary>
        /// Vrací datum parametrů weekOfYear a year :
        /// 
        /// pro weekOfYear = 19 a year = 2011 první 9. 5. 2011
        /// </summary>
        public static DateTime FirstDateOfWeek(int year, int weekOfYear)
        {
            DateTime jan1 = new DateTime(year, 1, 1);
            
            DayOfWeek firstDay = jan1.DayOfWeek;
            int daysToAdd = ((int)firstDay == 0) ? 7 : (int)jan1.DayOfWeek; //Je li neděle ((int)0) tak je to 7. den v týdnu(0 + 7)
            
            // This is the Monday on or before 1 January. Sunday is mapped to 7 so the subtraction
            // goes back six days instead of forward one. For 2011 (1 January a Saturday), that
            // gives 27 December 2010.
            DateTime firstMonday = jan1.AddDays(1 - daysToAdd);

            switch (firstDay)
            {
                case DayOfWeek.Monday:
                case DayOfWeek.Tuesday:
                case DayOfWeek.Wednesday:
                case DayOfWeek.Thursday:
                {
                   // When 1 January falls Monday to Thursday, the week of firstMonday is already
                   // week 1, so one week less is added. For 2011 (Saturday) there is no decrement:
                   // 27 December 2010 + 19 * 7 days = 9 May 2011.
                   weekOfYear--;
                   break;
                }
                default:
                   break;
            }

            return firstMonday.AddDays(weekOfYear * 7);
        }

        /// <summary>
        /// Aplikuje styl do data pro zobrazení html pohledem
        /// </summary>
        public static void TransformXML(Stream sXmlPath, string sXslPath, string fileName)
        {
            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Parse;
                // DTDs are parsed, but with no resolver no external DTD or entity is fetched.
                readerSettings.XmlResolver = null;
                XPathDocument doc = new XPathDocument(XmlReader.Create(sXmlPath, readerSettings));
                XslCompiledTransform _xsl = new XslCompiledTransform();
                _xsl.Load(sXslPath);
                // Create a file to write to.
                using (XmlTextWriter writer =
                    new XmlTextWriter(fileName + ".html", null))
                {
                    // Do the transformation and output to the file
                    _xsl.Transform(doc, null, writer);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Vrací číselnou major a minor verzi dle formátu verze s tečkou jako oddělovačem
        /// </summary>
        /// <param name="verze">verze oddělená tečkama: u_verze.c_verze</param>
        /// <param name="offset">offset v poli parametru vrze filledovaném url a verzí zavolejte 1, pokud samotná verze, parametr bude 0</param>
        /// <param name="major">výstupní hodnota u_verze</param>
        /// <param name="minor">výstupní hodnota c_verze</param>
        /// <returns>přočitá verze proci</returns>
        public static bool GetMajorMinor(string verze, int offset, out int major, out int minor)
        {
            major = -1;
            minor = -1;

            string[] param = verze.Split('.');

            for (int j = param[offset].Length - 1; j >= 0; j--)
            {
                if (!Char.IsNumber(param[offset], j))
                {
                    // Scans the first part from its end and keeps the trailing digits. For
                    // "app/v1.25b" with offset 0, the first part "app/v1" gives major 1.
                    major = (int)Convert.ChangeType(param[offset].Substring(j + 1), typeof(int), null);
                    break;
                }
            }
            if (major == -1)
            {
                //zde nebyl nalezen verze major ani s good url a parametrem / konverze verze proti majoru
                major = (int)Convert.ChangeType(param[offset], typeof(int), null);
            }

            //minor        
            for (int j = 0; j < param[offset + 1].Length; j++)
            {
                if (!Char.IsNumber(param[offset + 1], j))
                {
                    // Keeps the leading digits of the next part: "25b" gives minor 25. An empty
                    // digit run makes Convert throw FormatException, and a missing part after the
                    // dot throws IndexOutOfRangeException.
                    minor = (int)Convert.ChangeType(param[offset + 1].Substring(0, j), typeof(int), null);
                    break;
                }
            }
            if (minor == -1)
            {
                minor = (int)Convert.ChangeType(param[offset + 1], typeof(int), null);
            }
            // Any conversion that succeeds yields a non-negative value, so when this line is
            // reached the result is true. Failures surface as exceptions.
            return ((major != -1) && (minor != -1));
        }

        public static string ReadFile(string file)
        {
            // The name is always taken relative to the startup folder, so an absolute path here
            // does not work.
            file = Application.StartupPath + "\\" + file;
            if (!File.Exists(file))
            {
                throw new Exception(string.Format("Soubor neexistuje:{0}", file));
            }
            using (StreamReader reader = new StreamReader(file))
            {
                return reader.ReadToEnd();
            }
        }

        #region ošetření jediné instance programu

        private static Mutex _instanceMutex;

        /// <summary>
        /// Zkontroluje instanci programu
        /// </summary>
        /// <example>
        /// static void Main(string[] args)
        ///  {
        ///     if (Common.IsAlreadyRunning())
        ///     {        
        ///         MessageBox.Show(
        ///             "SyncMT program běží již, ukončete ho",
        ///             "SyncMT",
        ///             MessageBoxButtons.OK,
        ///             MessageBoxIcon.Warning
        ///         );        
        ///     }        
        ///     else
        ///     {
        ///         Application.Run();
        ///     }
        /// }
        /// </example>
        public static bool IsAlreadyRunning()
        {
            string EXE_path = Assembly.GetExecutingAssembly().Location;
            FileSystemInfo fileSystemInfo = new FileInfo(EXE_path);
            string EXE_name = fileSystemInfo.Name;

            bool added;
            // The Global\ prefix makes the name visible across all sessions on the machine. The
            // name is only the exe file name, so copies in different folders also block each
            // other.
            Mutex mux = new System.Threading.Mutex(true, @"Global\" + EXE_name, out added);
            if (added)
            {
                mux.ReleaseMutex();
                // The mutex is released at once but kept in a static field. The named object then
                // stays alive for the whole process and later instances see added == false.
                // Ownership is not what is tested.
                _instanceMutex = mux;
            }
            return !added;
        }

        #endregion ošetření jediné instance programu
        /// <summary>
        /// posune o jedno rtaz vet a zjisti shinz jedna z nich a next je ta co je delsi, z delsi odstrani shodnz parametr
        /// </summary>
        public static string GetStringDiff(string a, string b)
        {
            string cache;
            if (a.Contains(b))
            { }
            else if (b.Contains(a))
            {
                cache = a;
                a = b;
                b = cache;
            }
            else
            {
                return string.Empty;
            }

            //od nyní a je delší a b je kratší, odebere kratší z dlouhého a nechá * za tím další přišedší
            //kratší zakončený oddělovačem (složka zadaná i s "\") už další znak k přeskočení nemá
            if (b.EndsWith("\\") || b.EndsWith("/")) b = b.Remove(b.Length - 1);
            int index = a.IndexOf(b);
            if (index == -1) return string.Empty;
            if (index + b.Length + 1 > a.Length) return string.Empty;

            // The +1 skips the separator after the shorter string. Example: a =
            // "C:\data\sub\x.txt", b = "C:\data\" gives "sub\x.txt". Argument order does not
            // matter, and equal strings give an empty result.
            return a.Substring(index + b.Length + 1);
        }

        public static void SetDoubleBuffered(Control control)
        {
            // DoubleBuffered is protected on Control, so it can only be set from outside through
            // reflection.
            typeof(Control).InvokeMember("DoubleBuffered",
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.SetProperty, null, control, new object[] { true });
        }

        /// <summary>
        /// Vrací MAC adresu pc na kterém běží program
        /// </summary>
        public static string GetMACAddress()
        {
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    // Returns the first Ethernet interface in enumeration order, whether or not it
                    // is up. PhysicalAddress.ToString gives hex digits without separators. Null
                    // means no Ethernet interface was found.
                    return item.GetPhysicalAddress().ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Vrací SN pevného disku, na kterém je program nainstalován
        /// </summary>
        public static string GetHddSn()
        {
            // The drive is the one holding the Windows system directory, written as for example
            // "C:", which the WMI DeviceID expects.
            string drive = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd(Path.DirectorySeparatorChar);

            using (ManagementObjectSearcher partitions = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + drive + "'} WHERE ResultClass=Win32_DiskPartition"))
            {
                foreach (ManagementObject partition in partitions.Get())
                {
                    using (ManagementObjectSearcher drives = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE ResultClass=Win32_DiskDrive"))
                    {
                        foreach (ManagementObject disk in drives.Get())
                        {
                            // WMI is walked from logical disk to partition to physical drive, and
                            // the first physical drive found decides the result.
                            return disk["SerialNumber"].ToString().Trim();
                        }
                    }
                }
            }
            return null;
        }

        #endregion PUBLIC STATIC
    }
    
    public class Serializer
    {
        #region Jediná instance programu
        private static object zamek = new object();
        #endregion

        #region PUBLIC STATICS
        public static object LoadSetting(string file)
        {
            // One static lock serializes every load and save in this process, so a read never sees
            // a half-written file from another thread here.
            lock (zamek)
            {          
                if (!File.Exists(file))
                {
                    // A missing file gives null rather than an exception. Callers must handle null
                    // as "no settings".
                    return null;
                }
                Serializer serializer = new Serializer();
                ObjectToSerialize _ObjectToSerialize = serializer.DeSerializeObject(file);
                return _ObjectToSerialize.Object2Serialize;
            }
        }

        public static void SaveSetting<T>(String file, T data)
        {
            lock (zamek)
            {
                if (!File.Exists(file))
                {
                    using (File.Create(file))
                    {
                        //nevytvoří objekt pokud je prázdný, forsed p[ro regulér save]
                    }
                }

                Serializer serializer = new Serializer();
                ObjectToSerialize _ObjectToSerialize = new ObjectToSerialize();
                _ObjectToSerialize.Object2Serialize = data;
                serializer.SerializeObject(file, _ObjectToSerialize);
            }
        }
        #endregion

        #region PRIVATES

        /// <summary>
        /// wrap for Seriazible object
        /// </summary>
        [Serializable()]
        internal class ObjectToSerialize : ISerializable
        {
            private object _Object2Serialize;
            public object Object2Serialize
            {
                get { return _Object2Serialize; }
                set { _Object2Serialize = value; }
            }

            public ObjectToSerialize()
            {
            }

            // Deserialization. 
            public ObjectToSerialize(SerializationInfo info, StreamingContext ctxt)
            {
                // Inside this constructor Object2Serialize is still null, so the type passed to
                // GetValue is always System.Object. That accepts whatever type was stored under
                // the key.
                if (Object2Serialize == null)
                {
                    Object2Serialize = new object();
                }

                // The stored object comes back as its original type only if that type can still be
                // loaded under its recorded name.
                Object2Serialize = info.GetValue("ObjectStruct", Object2Serialize.GetType());
            }

            // Serialization. 
            public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
            {
                // The key must match the one read in the deserialization constructor.
                info.AddValue("ObjectStruct", Object2Serialize);
            }
        }
        /// <summary>
        /// Serialize object to filename
        /// </summary>
        private void SerializeObject(string filename, ObjectToSerialize objectToSerialize)
        {
            using (Stream stream = File.Open(filename, FileMode.Create))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bFormatter.Serialize(stream, objectToSerialize);
            }
        }

        /// <summary>
        /// Deserialize object Where the filename is the serialized project object, and the parameter T is the object itself
        /// </summary>
        private ObjectToSerialize DeSerializeObject(string filename)
        {
            ObjectToSerialize _ObjectToSerialize;
            using (Stream stream = File.Open(filename, FileMode.Open))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                _ObjectToSerialize = (ObjectToSerialize)bFormatter.Deserialize(stream);
            }
            return _ObjectToSerialize;
        }

        #endregion PRIVATES
    }

    #region MEGA serial

    public class cSerialPort : MEgA_Comm
    {
        //Vlastnosti
        //port každé instance, aby obsluha příjmu signalizovala právě tu, která na odpověď čeká
        private System.IO.Ports.SerialPort m_sp;
        /// <summary>
        /// zajištění čekací funkce na signál ze serial portu m_sp_DataReceived
        /// </summary>
        private System.Threading.EventWaitHandle TransFlag = new System.Threading.AutoResetEvent(false);
        private byte[] RxBuffer = new byte[0];

        //Metody

        /// <summary>
        /// Konstruktor Port COMx 115200bit/s 8data bitů, nobyty 1 stopbit bez paritního bitu a handshaking bez ACK
        /// </summary>
        /// <param name="port">port COM parametr x</param>
        public cSerialPort(int port, enmCommProtocol commProtocol)
        {
            if (m_sp == null)
            {
                m_sp = new System.IO.Ports.SerialPort();
                m_sp.PortName = "COM" + port.ToString();
                m_sp.BaudRate = 115200;
                m_sp.Parity = System.IO.Ports.Parity.None;
                m_sp.DataBits = 8;
                if (commProtocol == enmCommProtocol.P202)
                {
                    // P202 uses one stop bit and Modbus two. Any other protocol keeps the
                    // SerialPort default.
                    m_sp.StopBits = System.IO.Ports.StopBits.One;
                }
                else if (commProtocol == enmCommProtocol.Modbus)
                {
                    m_sp.StopBits = System.IO.Ports.StopBits.Two;
                }
               
                //ACK je obsažen v mégácáče
                m_sp.Handshake = System.IO.Ports.Handshake.None;
                m_sp.ReadTimeout = 500;
                m_sp.WriteTimeout = 500;

                //obsluha chyby spojení
                m_sp.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(m_sp_ErrorReceived);
                //přijetí dat
                m_sp.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(m_sp_DataReceived);


                try
                {
                    //otevřeme port
                    m_sp.Open();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Obsluha chyby na rozhraní
        /// </summary>
        private void m_sp_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {

        }

        /// <summary>
        /// asynchronní příjem
        /// </summary>
        void m_sp_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // The event can fire after an earlier handler has already drained the buffer.
            // Returning here leaves TransFlag unset.
            if (m_sp.BytesToRead == 0)
                return;

            try
            {
                byte[] buff = new byte[0];
                // Reads whatever is buffered, then waits 50 ms for more. The frame is taken as
                // complete after the first 50 ms without new bytes.
                do
                {
                    int cnt = buff.Length;
                    Array.Resize<byte>(ref buff, buff.Length + m_sp.BytesToRead);
                    m_sp.Read(buff, cnt, m_sp.BytesToRead);
                    System.Threading.Thread.Sleep(50);
                }
                while (m_sp.BytesToRead > 0);
                // The buffer is replaced, not appended to, so Transact sees only the last received
                // frame.
                RxBuffer = buff;
            }
            catch (Exception ex)
            {
                Log.Write(Log.enmMessageType.Error, string.Format("m_sp_DataReceived() - {0}", ex.Message), Log.enmLevel.None);
                //neúplný příjem není odpověď: Transact vrátí null
                RxBuffer = null;
            }
            finally
            {
                //signál převzetí dat
                TransFlag.Set();
            }
        }

        /// <summary>
        /// Synchronní komunikace přes sériový port
        /// </summary>
        /// <param name="toSend">buffer k odeslání</param>
        public Byte[] Transact(byte[] toSend)
        {
            Send(toSend);
            // WaitOne on the AutoResetEvent consumes the signal. The reply must arrive and go
            // quiet within 600 ms, otherwise null is returned even if data comes later.
            if (TransFlag.WaitOne(600, false))//čeká na procedůru přijmu dat max po dobu timeout 600ms
                return RxBuffer;
            else
                //informace o tom, že to nikdy nepřišlo indikující chybu
                return null;
        }

        /// <summary>
        /// asynchronní metoda send serial port
        /// </summary>
        /// <param name="buff">buffer odesílaných dat</param>
        void Send(byte[] buff)
        {
            //reset přijmu
            if (null == m_sp)
                return;
            // Stale input is dropped and the event is reset before writing. This way a late reply
            // to the previous transaction cannot satisfy the wait for this one.
            m_sp.DiscardInBuffer();
            //zruší signál odpovědi, která přišla až po timeoutu minulé transakce
            TransFlag.Reset();
            //send data in buffer
            m_sp.Write(buff, 0, buff.Length);
        }

        public void Close()
        {
            // Only an open port is closed, so a second call does nothing.
            if (m_sp != null && m_sp.IsOpen)
            {
                m_sp.Close();
            }
        }
    }

    #endregion MEGA serial
}
