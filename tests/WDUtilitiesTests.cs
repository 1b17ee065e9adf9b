/*
 * Checks the shared utility classes, one group per test class: size strings, fixed-width binary
 * stream writing and reading, the XML-backed SerializableDictionary, the lazily filled Folder
 * tree, error-message lookup, SyncInvoke on a dispatcher, and WindowHelper's exception and help
 * helpers. Each test works on its own in-memory streams, strings or temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using WDUtilities;
using WDUtilities.Converters;
using Xunit;

namespace ObsaVioSecurity.Tests
{
    public class SizeStringTests
    {
        [Fact]
        public void BytesToStringGivesDecimalAndBinaryUnitsFromTheTable()
        {
            // Without a SizeType, 999 stays in GB and 1500 is shown as 1.5 TB, which format "0"
            // rounds to 2, so these units step by 1000.
            Assert.Equal("2 TB", BytesToString.TotalString(1500, "0"));
            Assert.Equal("999 GB", BytesToString.TotalString(999, "0"));
            // With a SizeType the divisor is binary: 1536 / 1024 = 1.5 KB.
            Assert.Equal("1.5 KB", BytesToString.TotalString(1536, BytesToString.SizeType.KB, "0.0"));
            Assert.Equal("3 MB", BytesToString.TotalString(3 * 1048576UL, BytesToString.SizeType.MB, "0"));
            Assert.Equal("2 GB", BytesToString.TotalString(2 * 1073741824UL, BytesToString.SizeType.GB, "0"));
            Assert.Equal("1 TB", BytesToString.TotalString(1099511627776UL, BytesToString.SizeType.TB, "0"));
            // Byte counts come out whole, and the "0.00" format is not applied to them.
            Assert.Equal("12 bytes", BytesToString.TotalString(12, BytesToString.SizeType.Bytes, "0.00"));
        }

        [Fact]
        public void CompareGivesTheDifferenceToWholeUnits()
        {
            // Each Compare returns the bytes minus count whole units: 3000 - 2 × 1024 = 952,
            // 1048575 - 1048576 = -1 with the default count of one, and 2147483648 - 2 ×
            // 1073741824 = 0.
            Assert.Equal(952, BytesToString.CompareKB(3000, 2));
            Assert.Equal(-1, BytesToString.CompareMB(1048575));
            Assert.Equal(0, BytesToString.CompareGB(2147483648UL, 2));
            Assert.True(BytesToString.CompareTB(1099511627777UL) > 0);
        }

        [Fact]
        public void SizeConverterTruncatesAndPicksTheUnit()
        {
            // BytesToString truncates to the largest whole unit: 1572864 is 1.5 MB and prints as 1
            // MB, 2047 bytes print as 1 KB, and a negative count stays in bytes.
            Assert.Equal("1 MB", SizeConverter.BytesToString(1572864));
            Assert.Equal("3 GB", SizeConverter.BytesToString(3L * 1073741824));
            Assert.Equal("1 KB", SizeConverter.BytesToString(2047));
            Assert.Equal("-5 bytes", SizeConverter.BytesToString(-5));

            // 512 bytes, half a KB, comes out as 1 KB, and a format adds the decimals: 1572864
            // with "0.0" is 1.5 MB.
            Assert.Equal("1 KB", SizeConverter.TotalString(512));
            Assert.Equal("1.5 MB", SizeConverter.TotalString(1572864, "0.0"));
            // Passing false drops the unit but keeps the space after the number.
            Assert.Equal("2 ", SizeConverter.TotalString(2 * 1099511627776.0, "0", false));
            // UnitsString gives only the unit name, and an empty string below 1024 bytes.
            Assert.Equal("GB", SizeConverter.UnitsString(1073741824));
            Assert.Equal("TB", SizeConverter.UnitsString(1099511627776));
            Assert.Equal("KB", SizeConverter.UnitsString(1024));
            Assert.Equal("", SizeConverter.UnitsString(1023));
        }
    }

    public class ConverterTests
    {
        [Fact]
        public void EveryTypeRoundTrips()
        {
            // Each value goes out at a fixed width with no type tag, so the reads below must come
            // in the same order; chars take two bytes each, and "name" fills an 8-char field of 16
            // bytes, giving 52 bytes in all.
            var stream = new MemoryStream();
            ConverterWriter.Write(stream, (byte)200);
            ConverterWriter.Write(stream, true);
            ConverterWriter.Write(stream, 'x');
            ConverterWriter.Write(stream, new[] { 'a', 'b' });
            ConverterWriter.Write(stream, (short)-3);
            ConverterWriter.Write(stream, -70000);
            ConverterWriter.Write(stream, -5000000000L);
            ConverterWriter.Write(stream, "name", 8);
            ConverterWriter.Write(stream, (ushort)65000);
            ConverterWriter.Write(stream, 4000000000U);
            ConverterWriter.Write(stream, ulong.MaxValue);
            Assert.Equal(1 + 1 + 2 + 4 + 2 + 4 + 8 + 16 + 2 + 4 + 8, stream.Length);
            stream.Position = 0;

            byte b = 0; bool flag = false; char c = ' '; char[] chars = new char[2]; short s = 0; int i = 0; long l = 0;
            string text = null; ushort us = 0; uint ui = 0; ulong ul = 0;
            // Each Read returns the number of bytes it took, matching the width written.
            Assert.Equal(1, ConverterReader.Read(stream, ref b));
            Assert.Equal(1, ConverterReader.Read(stream, ref flag));
            Assert.Equal(2, ConverterReader.Read(stream, ref c));
            Assert.Equal(4, ConverterReader.Read(stream, ref chars));
            Assert.Equal(2, ConverterReader.Read(stream, ref s));
            Assert.Equal(4, ConverterReader.Read(stream, ref i));
            Assert.Equal(8, ConverterReader.Read(stream, ref l));
            Assert.Equal(16, ConverterReader.Read(stream, ref text, 8));
            Assert.Equal(2, ConverterReader.Read(stream, ref us));
            Assert.Equal(4, ConverterReader.Read(stream, ref ui));
            Assert.Equal(8, ConverterReader.Read(stream, ref ul));

            Assert.Equal(200, b);
            Assert.True(flag);
            Assert.Equal('x', c);
            Assert.Equal("ab", new string(chars));
            Assert.Equal(-3, s);
            Assert.Equal(-70000, i);
            Assert.Equal(-5000000000L, l);
            // The padding of the 8-char field is dropped when the string is read back.
            Assert.Equal("name", text);
            Assert.Equal(65000, us);
            Assert.Equal(4000000000U, ui);
            Assert.Equal(ulong.MaxValue, ul);
        }

        [Fact]
        public void ReadersReturnTheBytesActuallyReadAtTheEnd()
        {
            // Only one byte is there, so reading an int returns 1 for the partial read and the
            // next read returns 0 at the end; the value left in i is not checked.
            var stream = new MemoryStream(new byte[] { 7 });
            int i = 0;
            byte b = 0;
            Assert.Equal(1, ConverterReader.Read(stream, ref i));
            Assert.Equal(0, ConverterReader.Read(stream, ref b));
        }

        [Fact]
        public void StringLongerThanItsFieldThrows()
        {
            // A 7-char string does not fit a 3-char field, and the writer throws
            // IndexOutOfRangeException rather than cutting the string.
            Assert.Throws<IndexOutOfRangeException>(() => ConverterWriter.Write(new MemoryStream(), "toolong", 3));
        }
    }

    public class SerializableDictionaryTests
    {
        [Fact]
        public void ToStringThenFromStringGivesThePairsBackAsStrings()
        {
            var map = new SerializableDictionary { { "a", 1 }, { "b", "two" } };
            // Values come back as strings whatever their type, so the int 1 reads as "1".
            SerializableDictionary back = SerializableDictionary.FromString(map.ToString());
            Assert.Equal(2, back.Count);
            Assert.Equal("1", back["a"]);
            Assert.Equal("two", back["b"]);
            // Cut-off XML yields an empty dictionary rather than an exception.
            Assert.Empty(SerializableDictionary.FromString("<format><pair"));
        }

        [Fact]
        public void XmlSerializerReadsEveryPair()
        {
            var serializer = new XmlSerializer(typeof(SerializableDictionary));
            // Elements other than pair are skipped along with their children, and the pairs keep
            // document order.
            var map = (SerializableDictionary)serializer.Deserialize(new StringReader(
                "<format><pair key=\"a\" val=\"1\"/><other><x/></other><pair key=\"b\" val=\"2\"/></format>"));
            Assert.Equal(new[] { "a", "b" }, map.Keys.ToArray());
            Assert.Equal("2", map["b"]);

            var written = new SerializableDictionary { { "k", "v" } };
            // The ToString form and the serializer's own output both read back, and an empty
            // format element gives an empty dictionary.
            var read = (SerializableDictionary)serializer.Deserialize(new StringReader(written.ToString()));
            Assert.Equal("v", read["k"]);
            var text = new StringWriter();
            serializer.Serialize(text, written);
            Assert.Equal("v", ((SerializableDictionary)serializer.Deserialize(new StringReader(text.ToString())))["k"]);
            Assert.Empty((SerializableDictionary)serializer.Deserialize(new StringReader("<format/>")));
        }

        [Fact]
        public void CategoriesAreWrittenAsWellFormedXml()
        {
            var map = new SerializableDictionary { { "a", 1 } };
            // A categories entry is written as its own element, not as a pair: one user element
            // per key, the empty inner dictionary included, and each inner entry with val and size
            // attributes.
            map["categories"] = new Dictionary<string, Dictionary<string, long>>
            {
                { "alice", new Dictionary<string, long> { { "photos", 10 }, { "music", 20 } } },
                { "bob", new Dictionary<string, long>() }
            };
            XDocument doc = XDocument.Parse(map.ToString());
            XElement alice = doc.Root.Element("categories").Elements("user").First();
            Assert.Equal("alice", (string)alice.Attribute("val"));
            Assert.Equal(new[] { "photos:10", "music:20" },
                alice.Elements().Select(x => (string)x.Attribute("val") + ":" + (string)x.Attribute("size")).ToArray());
            Assert.Equal(2, doc.Root.Element("categories").Elements("user").Count());
            Assert.Single(doc.Root.Elements("pair"));
        }
    }

    public class FolderTests
    {
        [Fact]
        public void SubFoldersAreSortedFilledLazilyAndRefreshed()
        {
            // The root holds three subfolders and one file, created out of order, to check sorting
            // and that files are left out.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            foreach (string name in new[] { "b", "c", "a" })
            {
                Directory.CreateDirectory(Path.Combine(root, name));
            }
            File.WriteAllText(Path.Combine(root, "file.txt"), "");
            try
            {
                // The second argument lists paths shown as disabled, here b; no PropertyChanged
                // fires until ItemSource is first read, and that first read raises ItemSource
                // once.
                var folder = new Folder(root, new[] { Path.Combine(root, "b") });
                var changed = new List<string>();
                folder.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                Assert.Empty(changed);

                Assert.Equal(new[] { "a", "b", "c" }, folder.ItemSource.Select(x => x.Name).ToArray());
                Assert.Equal(new[] { "ItemSource" }, changed.ToArray());
                Assert.Equal(new[] { true, false, true }, folder.ItemSource.Select(x => x.IsEnabled).ToArray());
                Assert.True(folder.IsEnabled);

                Directory.Delete(Path.Combine(root, "c"));
                Directory.CreateDirectory(Path.Combine(root, "aa"));
                // A plain Refresh adds the new folder aa but keeps c although c is already
                // deleted; Refresh(true) rebuilds the list and drops it.
                folder.Refresh();
                Assert.Equal(new[] { "a", "aa", "b", "c" }, folder.ItemSource.Select(x => x.Name).ToArray());
                folder.Refresh(true);
                Assert.Equal(new[] { "a", "aa", "b" }, folder.ItemSource.Select(x => x.Name).ToArray());
                // A missing directory with a null path list gives an empty ItemSource rather than
                // an exception.
                Assert.Empty(new Folder(Path.Combine(root, "missing"), null).ItemSource);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }

    public class ErrorStringTests
    {
        [Fact]
        public void FromExceptionMapsEachKindToItsTableText()
        {
            // A WebException maps by its status, and a SocketException found as an inner exception
            // gets the same connect text.
            Assert.Equal("Cannot connect. Check the network connection and try again.",
                ErrorString.FromException(new WebException("x", WebExceptionStatus.ConnectFailure)));
            Assert.Equal("The operation timed out.", ErrorString.FromException(new WebException("x", WebExceptionStatus.Timeout)));
            Assert.Equal("Cannot connect. Check the network connection and try again.",
                ErrorString.FromException(new Exception("outer", new SocketException(10061))));
            Assert.Equal("The request is not valid.", ErrorString.FromException(new UriFormatException()));
            Assert.Equal("Access is forbidden.", ErrorString.FromException(new UnauthorizedAccessException()));
            Assert.Equal("The file or folder cannot be found.", ErrorString.FromException(new FileNotFoundException()));
            // With no exception the explicit code picks the text; a code outside the table falls
            // back to the exception's own message.
            Assert.Equal("There is not enough space on the disk.", ErrorString.FromException(null, ErrorString.ErrorCode.DiskFull));
            Assert.Equal("own message", ErrorString.FromException(new Exception("own message"), (ErrorString.ErrorCode)12345));
        }

        [Fact]
        public void FromHresultUsesTheTableThenTheSystem()
        {
            // A code in the table gets its own text; another HRESULT is expected to get a
            // non-empty system message with no "ERROR_" name in it.
            Assert.Equal("Access is denied. You do not have permission to use this file or folder.",
                unchecked((int)0x8200000D).FromHresult());
            string system = unchecked((int)0x80070005).FromHresult();
            Assert.False(string.IsNullOrEmpty(system));
            Assert.DoesNotContain("ERROR_", system);
            // A string that is not a number comes back unchanged.
            Assert.Equal("zz", ErrorString.GetStringFromHResult("zz"));
        }

        [Fact]
        public void HttpStatusMapsToErrorCodes()
        {
            // Status codes map in groups: Created gives Success but NoContent gives Unknown, and a
            // gateway timeout counts as Timeout rather than a connection error.
            Assert.Equal(ErrorString.ErrorCode.Success, ErrorString.GetErrorFromHttpStatus(HttpStatusCode.Created));
            Assert.Equal(ErrorString.ErrorCode.NotFound, ErrorString.GetErrorFromHttpStatus(HttpStatusCode.NotFound));
            Assert.Equal(ErrorString.ErrorCode.Timeout, ErrorString.GetErrorFromHttpStatus(HttpStatusCode.GatewayTimeout));
            Assert.Equal(ErrorString.ErrorCode.ConnectionError, ErrorString.GetErrorFromHttpStatus(HttpStatusCode.BadGateway));
            Assert.Equal(ErrorString.ErrorCode.OutOfRange, ErrorString.GetErrorFromHttpStatus(HttpStatusCode.RequestedRangeNotSatisfiable));
            Assert.Equal(ErrorString.ErrorCode.Unknown, ErrorString.GetErrorFromHttpStatus(HttpStatusCode.NoContent));
        }
    }

    public class SyncInvokeAndWindowHelperTests
    {
        [Fact]
        public void SyncInvokeRunsInlineOnTheDispatcherThreadAndRaisesCompleted()
        {
            int thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // The delegate returns -1 unless it runs on the thread that started the test, so a
            // result of 5 (2 + 3) shows Invoke ran it there before returning; Completed receives
            // the SyncInvoke itself.
            var invoke = new SyncInvoke(Dispatcher.CurrentDispatcher,
                new Func<int, int, int>((a, b) => System.Threading.Thread.CurrentThread.ManagedThreadId == thread ? a + b : -1), 2, 3);
            SyncInvoke completed = null;
            invoke.Completed += si => completed = si;
            invoke.Invoke();
            Assert.Same(invoke, completed);
            Assert.Equal(5, invoke.result);
        }

        [Fact]
        public void BuildExceptionStringJoinsEveryMessageOutermostFirst()
        {
            // Messages are joined with Environment.NewLine, outermost first, with no trailing line
            // break.
            var ex = new Exception("outer", new InvalidOperationException("middle", new ArgumentException("inner")));
            Assert.Equal("outer" + Environment.NewLine + "middle" + Environment.NewLine + "inner", WindowHelper.BuildExceptionString(ex));
        }

        [Fact]
        public void HelpWithATagDoesNothingWithoutADefaultBrowser()
        {
            // The test expects no default browser to be found here, and ShowHelp with a tag must
            // then return without throwing.
            Assert.Equal("", WindowHelper.GetDefaultBrowser());
            WindowHelper.ShowHelp("#sync");
        }
    }
}
