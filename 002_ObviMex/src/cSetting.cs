using System;
using System.Collections.Generic;
using System.Printing;

namespace ObviMex
{
    /// <summary>
    /// Formáty papíru; hodnoty dává frmPrintingTask.GetPdfFormat (index i na 5 - i).
    /// </summary>
    public enum enmFormat
    {
        A0 = 0,
        A1 = 1,
        A2 = 2,
        A3 = 3,
        A4 = 4,
        A5 = 5,
        XY = 6
    }

    public enum enmBoxStatus
    {
        None,
        PrintReady,
        Done,
        NoPrintQueue,
        MoreJobs
    }

    /// <summary>
    /// Nastavení programu, ukládané do Program.SETTING_FILE.
    /// </summary>
    [Serializable]
    public class cSetting
    {
        public List<cPrinter> Printers = new List<cPrinter>();
        public string WorkingDir = String.Empty;
    }

    [Serializable]
    public class cPrinter
    {
        public string Name = String.Empty;
        public bool Enabled;
        public List<enmFormat> Formats = new List<enmFormat>();
        public List<string> Suffixes = new List<string>();
        /// <summary>
        /// Soubory nalezené skenováním pracovního adresáře; nejsou součástí nastavení.
        /// </summary>
        [NonSerialized]
        public List<cFile> AvalaibleFiles = new List<cFile>();
    }

    public class cFile
    {
        public string Name;
        public enmFormat Format;
        public enmBoxStatus BoxStatus;
        public PrintJobStatus PrintStatus;
    }
}
