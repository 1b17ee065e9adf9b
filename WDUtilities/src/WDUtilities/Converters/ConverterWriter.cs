/*
 * Serializes primitive values to a Stream as raw bytes with no length prefixes or type tags. A
 * reader must therefore know the exact order and sizes of what was written. Numbers use
 * BitConverter, so their byte order follows the machine's endianness, and text is written as
 * UTF-16 code units.
 */
using System;
using System.Text;
using System.IO;

namespace WDUtilities.Converters
{
    public static class ConverterWriter
    {
        public static void Write(Stream stm, byte data)
        {
            stm.WriteByte(data);
        }

        public static void Write(Stream stm, bool data)
        {
            // A bool takes one byte, 1 or 0, rather than BitConverter's form.
            stm.WriteByte(data ? (byte)1 : (byte)0);
        }

        public static void Write(Stream stm, char data)
        {
            // BitConverter writes a char as its 2-byte UTF-16 code unit.
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, char[] data)
        {
            // Encoding.Unicode gives UTF-16 little-endian at 2 bytes per char, and GetBytes adds
            // no byte-order mark.
            byte[] buffer = Encoding.Unicode.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, double data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, Int16 data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, Int32 data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, Int64 data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, UInt16 data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, UInt32 data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, UInt64 data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        public static void Write(Stream stm, float data)
        {
            byte[] buffer = BitConverter.GetBytes(data);
            stm.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes exactly count chars, which is 2*count bytes, padding the unused slots with '\0'.
        /// For example, "ab" with count 4 writes a, b, \0, \0, which is 8 bytes. If data is longer
        /// than count, the array store throws IndexOutOfRangeException; a null data throws
        /// NullReferenceException.
        /// </summary>
        public static void Write(Stream stm, string data, Int32 count)
        {
            char[] buf = new char[count];
            Int32 i = 0;

            foreach (char c in data.ToCharArray())
            {
                buf[i] = c;
                i++;
            }

            Write(stm, buf);
        }
    }
}
