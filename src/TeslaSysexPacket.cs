/*
 * Builds and parses the device's command frames in a MemoryStream. For sending, start writes 0xf0
 * and the command byte, put methods append values as bytes with the top bit cleared, end appends
 * 0xf7, and getBytes copies the result. For receiving, the byte-array constructor wraps an answer
 * and the get methods read it in order from the current position, with remaining telling how much
 * is left.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace bluemidi
{
    class TeslaSysexPacket
    {        
        /// <summary>
        /// Holds the outgoing frame or the answer being parsed; the get methods share its position,
        /// so field order matters.
        /// </summary>
        private MemoryStream mBuffer;

        // receiving new packet (incomimg, with unknown content)
        public TeslaSysexPacket()
        {
            mBuffer = new MemoryStream(256);
        }

        // parsing existing data
        public TeslaSysexPacket(byte[] data)
        {
            // Wraps the answer array for reading from its first byte.
            mBuffer = new MemoryStream(data, 0, data.Length);
        }

        // get data
        public int getUint7()
        {
            
            // Returns -1 once the data is used up, because ReadByte does so at end of stream.
            return mBuffer.ReadByte();
        }

        public bool getBool()
        {
            return (mBuffer.ReadByte() == 1 );
        }

        public int getUint14 ()
        {
            // Low 7 bits first: bytes 44, 2 give 44 | (2 << 7) = 300.
            return mBuffer.ReadByte() | (mBuffer.ReadByte() << 7);
        }

        public int getUint21()
        {
            return mBuffer.ReadByte()| (mBuffer.ReadByte() << 7)| (mBuffer.ReadByte() << 14);
        }

        public long remaining ()
        {
            // Zero when all fields are read; the settings parser uses this to detect optional
            // trailing blocks.
            return mBuffer.Length - mBuffer.Position;
        }

        // this zero-ended string is stored
        // in fixed-size byte buffer

        public string getNullTerminatedString (int placeholder_len)
        {
            // Always consumes up to placeholder_len bytes, so the next field starts after the
            // fixed slot however short the text is.
            byte[] data = new byte[placeholder_len];

            mBuffer.Read(data, 0, placeholder_len);
            int i = 0;
            StringBuilder str = new StringBuilder(placeholder_len);
            while (i < placeholder_len ) 
            {
                char ch = (char)data[i];
                // Stops at the first zero byte: "1234" then a zero in a 5-byte slot gives "1234".
                if (ch == '\0') break;
                str.Append(ch);
                i++;
            }

            return str.ToString();
        }

        // send packet to go
        public static TeslaSysexPacket start(byte cmd)
        {

            TeslaSysexPacket p = new TeslaSysexPacket();            

            // add preamble
            p.mBuffer.WriteByte(0xf0);
            p.mBuffer.WriteByte(cmd);

            return p;
        }

        // complete command building and return buffer
        public TeslaSysexPacket end ()
        {            
            mBuffer.WriteByte(0xf7);
            return this;
        }

        private byte[] getFirstBitZeroBytes (int val) 
        {
            // Splits val into four 7-bit groups, low first: 300 gives 44, 2, 0, 0; bits above 28
            // are dropped.
            return new byte[] { (byte)(val & 127), (byte)((val >> 7) & 127), (byte)((val >> 14) & 127), (byte)((val >> 21) & 127)};
        }

        public TeslaSysexPacket putBool (bool data)
        {
            putUint7((byte)(data ? 1 : 0));
            return this;
        }

        public TeslaSysexPacket putUint7 (byte data) 
        {
            // Clears the top bit: 200 is written as 72.
            mBuffer.WriteByte((byte)(data & 127));
            return this;
        }

        public TeslaSysexPacket putUint7(int data)
        {
            // Casts to byte first, so 300 becomes 44 before masking.
            return putUint7((byte)data);
        }

        // this zero-ended string is stored
        // in fixed-size byte buffer; a longer one is cut to the buffer's size
        public TeslaSysexPacket putString(string data, int len)
        {
            // data must not be null; "abc" with len 5 becomes a, b, c, 0, 0.
            if (data.Length > len) data = data.Substring(0, len);
            while (data.Length < len) data += (char)0;
            // ASCII encoding turns non-ASCII characters into '?'.
            byte[] strs = System.Text.Encoding.ASCII.GetBytes(data);
            for (int i = 0; i < strs.Length; i++)
            {
                mBuffer.WriteByte((byte)(strs[i] & 127));
            }

            return this;
        }

        public TeslaSysexPacket putUint14 (int data)
        {
            byte[] b = getFirstBitZeroBytes(data);
            // High group first: 300 is written as 2 then 44.
            mBuffer.WriteByte(b[1]);
            mBuffer.WriteByte(b[0]);
            return this;
        }

        public TeslaSysexPacket putUint21 (int data)
        {
            byte[] b = getFirstBitZeroBytes(data);
            // High group first: 300000 is written as 18, 39, 96.
            mBuffer.WriteByte(b[2]);
            mBuffer.WriteByte(b[1]);
            mBuffer.WriteByte(b[0]);
            return this;
        }

        // return byte[] for send to port
        public byte[] getBytes ()
        {
            // Copies the whole buffer regardless of the current position.
            return mBuffer.ToArray();
        }
    }
}
