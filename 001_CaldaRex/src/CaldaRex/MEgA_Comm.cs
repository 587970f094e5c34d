using System;

namespace CaldaRex
{
    /// <summary>
    /// Commands, IEC 60870-5-104 values and the 202 frame of the MEg units.
    /// Frame: address (1 byte), command (2), data length (2), data, checksum (2, sum of all the
    /// bytes before it); numbers little-endian.
    /// </summary>
    public class MEgA_Comm
    {
        public enum enmCommProtocol { P202, Modbus }

        public enum MEgCmd : short
        {
            rADDR104 = 0x10,
            rxDEVICES = 0x11,
            rEXT = 0x12
        }

        public const int MEgA_Comm_Retry = 3;

        //IEC 60870-5-104 typy a příčiny přenosu
        public const byte M_ME_NC_1 = 13;
        public const byte M_ME_TF_1 = 36;
        public const byte cot_RQTG = 5;
        public const byte cot_IV = 20;
        public const byte cot_NOTYPEID = 44;
        public const byte cot_NOCOMMADDR = 46;
        public const byte cot_NOSTYPEID = 47;
        public const byte cot_NODATAREC = 48;
        public const byte TEST = 0x80;

        const int HEADER = 5;

        public static byte[] P202Encode(byte Adresa, Int16 Prikaz, byte[] Data)
        {
            if (Data == null) Data = new byte[0];
            byte[] frame = new byte[HEADER + Data.Length + 2];
            frame[0] = Adresa;
            Array.Copy(BitConverter.GetBytes(Prikaz), 0, frame, 1, 2);
            Array.Copy(BitConverter.GetBytes((UInt16)Data.Length), 0, frame, 3, 2);
            Array.Copy(Data, 0, frame, HEADER, Data.Length);
            Array.Copy(BitConverter.GetBytes(CheckSum(frame, frame.Length - 2)), 0, frame, frame.Length - 2, 2);
            return frame;
        }

        /// <summary>
        /// Data of a well-formed frame, null for a short or corrupted one.
        /// </summary>
        public static byte[] P202Decode(byte[] Frame)
        {
            if (Frame == null || Frame.Length < HEADER + 2)
                return null;
            int len = BitConverter.ToUInt16(Frame, 3);
            if (Frame.Length != HEADER + len + 2 || BitConverter.ToUInt16(Frame, Frame.Length - 2) != CheckSum(Frame, Frame.Length - 2))
                return null;
            byte[] data = new byte[len];
            Array.Copy(Frame, HEADER, data, 0, len);
            return data;
        }

        static UInt16 CheckSum(byte[] Frame, int Count)
        {
            UInt16 sum = 0;
            for (int i = 0; i < Count; i++)
                sum += Frame[i];
            return sum;
        }
    }
}
