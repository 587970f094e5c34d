/*
 * Writes timestamped log lines to a text file beside the running assembly and mirrors each message
 * into a native debug window. Setting ServiceName fixes the file path and opens the window, so it
 * must happen before the first Write, since it is the only place the path is assigned. Log.Write
 * filters by the global m_Level and appends one line under a lock. It then passes the message to
 * DWin, which turns the message type into a bit value for the private DbgWin wrapper around the
 * native calls.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Reflection;


namespace CaldaRex
    {
    public class Log
        {
        public enum enmMessageType
            {
            Error,
            Warning,
            Info,
            Trace
            }

     
        /// <summary>
        /// Threshold compared against m_Level: a message is written only when its level is not
        /// above m_Level, and None in m_Level turns logging off.
        /// </summary>
        public enum enmLevel
            {
            None = 0,
            Development = 1,
            All = 255
            }

        public class DWin
            {
            private static DbgWin m_DbgWin = new DbgWin();

            public enum MessageType
                {
                error,
                warning,
                info,
                trace
                }

            public static void Init(string Name)
                {
                try
                    {
                    m_DbgWin.Open(Name);
                    }
                catch (Exception e)
                    {
                    MessageBox.Show(e.Message);
                    }
                }

            public static void Close()
                {
                m_DbgWin.Close();
                }

            public static void Write(string msg, MessageType msgType)
                {
                Write(msg, (int)msgType);
                }
            
            /// <summary>
            /// Level 0 stays 0 and any other level n becomes the bit 1 &lt;&lt; (n-1), so info (2)
            /// becomes 2 and trace (3) becomes 4. Writes are serialized on the DbgWin type, and any
            /// exception is swallowed so a window failure never reaches the caller.
            /// </summary>
            public static void Write(string msg, int level)
                {
                lock (typeof(DbgWin))
                    {
                    try
                        {
                        m_DbgWin.Write(msg, (level == 0) ? 0 : 1 << (level - 1));
                        }
                    catch (Exception)
                        {
                        }
                    }
                }
            
            public static void Write(string msg)
                {
                Write(msg, DWin.MessageType.info);
                }
            
            public static void Write(string msg, Exception e)
                {
                Write(msg + System.Environment.NewLine + e.Message + System.Environment.NewLine + e.StackTrace, DWin.MessageType.error);
                }
            }

        /// <summary>
        /// Tracks whether the native window is open, so Close and Write return false without a
        /// native call when it is not, and the finalizer closes a window left open.
        /// </summary>
        private class DbgWin
            {
            private const int COLOR_WINDOWTEXT = 8;

            bool mIsOpen;

            [DllImport("ssrtl.dll")]
            private static extern int VFDbgOpen(string Name);
            [DllImport("ssrtl.dll")]
            private static extern int VFDbgClose();
            [DllImport("ssrtl.dll")]
            private static extern int VFDbgWrite(string Text, int Color, int Level);
            [DllImport("ssrtl.dll")]
            private static extern int VFDbgShow();
            [DllImport("User32.dll")]
            private static extern uint GetSysColor(int nIndex);

            public DbgWin()
                {
                mIsOpen = false;
                }

            ~DbgWin()
                {
                if (mIsOpen)
                    {
                    VFDbgClose();
                    }
                }

            /// <summary>
            /// Returns false only when already open; otherwise true, and mIsOpen is set only if the
            /// native open call does not throw.
            /// </summary>
            public bool Open(string Name)
                {
                if (mIsOpen) return false;
                try
                    {
                    VFDbgOpen(Name);
                    mIsOpen = true;
                }
                catch (Exception) { }
                    return true;
                }

            public bool Close()
                {
                if (!mIsOpen) return false;
                VFDbgClose();
                mIsOpen = false;
                return true;
                }

            public bool Write(string Text, int Level)
                {
                if (!mIsOpen) return false;
                // Text is drawn in the system window-text colour (index 8); the result is true
                // when the native call returns non-zero.
                return VFDbgWrite(Text, (int)GetSysColor(COLOR_WINDOWTEXT), Level) != 0;
                }

            public bool Show()
                {
                return VFDbgShow() != 0;
                }            
            }

        private static string m_LogFile;
        private static object zamek = new object();
        public static enmLevel m_Level = enmLevel.All;

        public static string ServiceName
            {
            private get { return m_LogFile; }
            set
                {
                // For value "Svc" the file is SvcLog.txt in the folder of the executing assembly.
                m_LogFile = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + value + "Log.txt";
                DWin.Init(value);
                }
            }
 
        public static void Write(enmMessageType type, string message)
            {
            Write(type, message, enmLevel.None);
            }

        /// <summary>
        /// Write message into Log window
        /// </summary>
        public static void Write(enmMessageType type, string message, enmLevel level)
            {
            // Example: with m_Level Development (1), a call at level All (255) is dropped, while
            // the two-argument overload (level None) passes.
            if (m_Level == enmLevel.None) return;
            if (m_Level < level) return;
            DWin.MessageType MT = DWin.MessageType.info;
            lock (zamek)
            {
                string l = string.Empty;
                switch (type)
                    {
                    case enmMessageType.Error: l = "E"; MT = DWin.MessageType.error; break;
                    case enmMessageType.Warning: l = "W"; MT = DWin.MessageType.warning; break;
                    case enmMessageType.Info: l = "I"; MT = DWin.MessageType.info; break;
                    case enmMessageType.Trace: l = "<"; MT = DWin.MessageType.trace; break;
                    }
                // OpenOrCreate does not truncate; the seek to the end below turns each call into
                // an append.
                FileStream flog = new FileStream(m_LogFile, FileMode.OpenOrCreate, FileAccess.Write);
                // Closed also when writing or flushing throws, so the file stays free for the next line.
                using (StreamWriter fLog = new StreamWriter(flog))
                    {
                    fLog.BaseStream.Seek(0, SeekOrigin.End);
                    fLog.WriteLine(l + " " + System.DateTime.Now.ToString() + "\t" + message);
                    fLog.Flush();
                    }
                // Runs inside the file lock, so window output keeps the same order as the file.
                DWin.Write(message, MT);
            }
            }
        }

    }
