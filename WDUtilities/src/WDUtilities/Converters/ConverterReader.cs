/*
 * Decodes primitive values from a stream by reading a fixed-size byte buffer for each type and
 * converting it with BitConverter. Each method passes on the count from Stream.Read, so callers
 * can detect a short read. The string overload builds on the char-array overload, which takes its
 * read size from the array it is given. Position lives only in the stream, so values must be read
 * in the same order and widths they were written.
 */
using System;
using System.IO;

namespace WDUtilities.Converters
{
    /// <summary>
    /// Reads little-endian values as written by ConverterWriter; each returns the byte count
    /// actually read.
    /// </summary>
    public static class ConverterReader
    {
        public static Int32 Read(Stream stm, ref byte storage)
        {
            byte[] data = new byte[1];
            // At end of stream Read returns 0, data[0] stays 0, and storage is set to 0.
            Int32 readSize = stm.Read(data, 0, 1);
            storage = data[0];
            return readSize;
        }

        public static Int32 Read(Stream stm, ref bool storage)
        {
            byte[] data = new byte[1];
            Int32 readSize = stm.Read(data, 0, 1);
            // ToBoolean is true for any nonzero byte, so a stored 2 also reads as true.
            storage = BitConverter.ToBoolean(data, 0);
            return readSize;
        }

        public static Int32 Read(Stream stm, ref char storage)
        {
            Int32 size = sizeof(char);
            byte[] data = new byte[size];
            // A short read leaves the remaining bytes zero, so the value is partial; callers must
            // check the returned size.
            size = stm.Read(data, 0, size);
            storage = BitConverter.ToChar(data, 0);
            return size;
        }

        /// <summary>
        /// Fills exactly storage.Length UTF-16 chars; its length, not the stream, decides how much
        /// is read.
        /// </summary>
        public static Int32 Read(Stream stm, ref char[] storage)
        {
            Int32 size = sizeof(char) * storage.Length;
            byte[] data = new byte[size];
            // One Read call may return fewer bytes than asked for even before the end; chars whose
            // bytes were not filled stay '\0'.
            size = stm.Read(data, 0, size);
            for (Int32 i = 0; i < storage.Length; ++i)
            {
                // Char i comes from bytes 2*i and 2*i+1; for example, index 3 uses bytes 6 and 7.
                storage[i] = BitConverter.ToChar(data, i * sizeof(char));
            }
            return size;
        }

        public static Int32 Read(Stream stm, ref Int16 storage)
        {
            Int32 size = sizeof(Int16);
            byte[] data = new byte[size];
            // As with char, a short read leaves the buffer's unfilled bytes zero, so the value is
            // partial.
            size = stm.Read(data, 0, size);
            storage = BitConverter.ToInt16(data, 0);
            return size;
        }

        public static Int32 Read(Stream stm, ref Int32 storage)
        {
            Int32 size = sizeof(Int32);
            byte[] data = new byte[size];
            size = stm.Read(data, 0, size);
            storage = BitConverter.ToInt32(data, 0);
            return size;
        }

        public static Int32 Read(Stream stm, ref Int64 storage)
        {
            Int32 size = sizeof(Int64);
            byte[] data = new byte[size];
            size = stm.Read(data, 0, size);
            storage = BitConverter.ToInt64(data, 0);
            return size;
        }

        /// <summary>
        /// Reads length UTF-16 chars, i.e. 2 * length bytes, then strips trailing spaces and NULs
        /// used as padding.
        /// </summary>
        public static Int32 Read(Stream stm, ref string storage, Int32 length)
        {
            // A length of 0 reads nothing and yields an empty string; a negative length throws
            // here.
            char[] data = new char[length];

            Int32 result = Read(stm, ref data);

            storage = new string(data);
            // Trailing spaces that belong to the text are removed too, so "ab " comes back as
            // "ab".
            storage = storage.TrimEnd(new char[] { ' ', '\0' });

            // The result counts bytes, not chars; a full read with length 5 returns 10.
            return result;
        }

        public static Int32 Read(Stream stm, ref UInt16 storage)
        {
            Int32 size = sizeof(UInt16);
            byte[] data = new byte[size];
            size = stm.Read(data, 0, size);
            storage = BitConverter.ToUInt16(data, 0);
            return size;
        }

        public static Int32 Read(Stream stm, ref UInt32 storage)
        {
            Int32 size = sizeof(UInt32);
            byte[] data = new byte[size];
            size = stm.Read(data, 0, size);
            storage = BitConverter.ToUInt32(data, 0);
            return size;
        }

        public static Int32 Read(Stream stm, ref UInt64 storage)
        {
            Int32 size = sizeof(UInt64);
            byte[] data = new byte[size];
            size = stm.Read(data, 0, size);
            storage = BitConverter.ToUInt64(data, 0);
            return size;
        }
    }
}
