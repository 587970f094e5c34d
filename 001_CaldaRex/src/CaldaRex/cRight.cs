/*
 * Serializable holder pairing a file name, null until set, with a list of cPristroj entries.
 */
using System;
using System.Collections.Generic;

namespace CaldaRex
{
    [Serializable]
    public class cRight
    {
        public List<cPristroj> Pristroje;

        public string Filename;

        public cRight() {
            Pristroje = new List<cPristroj>();
            Filename =null;
        }

        [Serializable]
        public class cPristroj
        {
            public int VyrCislo;
            public byte Value;
            /// <summary>
            /// Each entry holds an int, a byte and an enmTypMeg.
            /// </summary>
            public enmTypMeg TypPristroje;
        }
    }
}
