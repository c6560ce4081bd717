/*
 * Runs xUnit tests over the CommonHelper statics: bit and hex conversion, CRC16, JSON to and from
 * text and files, folder handling, Excel tables through NPOI, hourly logging, and the
 * single-instance and WiFi checks. Each test builds its own input and calls the helper directly.
 * Most tests also check the failure path, where the helpers give null or false for bad input
 * instead of throwing. Files go to unique temp paths named with a Guid, except the folder and log
 * tests, which use the current and base folders.
 */
using System.Collections;
using System.Data;
using LORNEREX.CommonHelper;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

// The broker of the MQTT tests takes one port and the helpers write shared files under the
// current folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORNEREX.Tests
{
    public class CommonHelperTests
    {
        [Fact]
        public void BitsAreSetClearedAndReadFromTheLeastSignificant()
        {
            // The loop covers each bit of a byte: for i = 3, setting bit 3 in 0 gives 1 << 3 = 8,
            // and clearing it in 0xFF gives 0xFF - 8 = 0xF7.
            for (short i = 0; i < 8; i++)
            {
                Assert.Equal(1 << i, ((byte)0).SetBit(i, 1));
                Assert.Equal(0xFF - (1 << i), ((byte)0xFF).SetBit(i, 0));
                Assert.Equal(1, ((byte)(1 << i)).GetBit(i));
                Assert.Equal(0, ((byte)~(1 << i)).GetBit(i));
            }
            // Bit 8 lies outside a byte, so reading it gives 0 and setting it leaves 0x0F as it
            // was; an out-of-range index is ignored rather than thrown on.
            Assert.Equal(0, ((byte)0xFF).GetBit(8));
            Assert.Equal(0x0F, ((byte)0x0F).SetBit(8, 1));

            // Bytes fill the BitArray least significant bit first, one byte after another, so 0x05
            // sets bits 0 and 2 and the second byte 0x01 sets bit 8; read back as one number that
            // is 1 + 4 + 256 = 0x105.
            BitArray bits = BitHelper.GetBitArrayByByte(new byte[] { 0x05, 0x01 });
            Assert.True(bits[0] && !bits[1] && bits[2] && bits[8]);
            Assert.Equal(0x105, BitHelper.BitToIntOne(bits));
            Assert.Equal(new byte[] { 0x05, 0x01 }, BitHelper.BitArrayToByteArray(bits));
            // Nine bits still give two bytes: the ninth bit becomes bit 0 of a second byte, and
            // the other bits of that byte stay 0.
            Assert.Equal(new byte[] { 0x01, 0x01 }, BitHelper.BitArrayToByteArray(new BitArray(new[] { true, false, false, false, false, false, false, false, true })));
        }

        [Fact]
        public void HexTextConvertsBothWays()
        {
            // Hex text is read two characters per byte, and lower-case digits as in "01 ff" are
            // accepted; AddEmpty puts a space between each pair.
            Assert.Equal("01 02 0A", ByteHelper.AddEmpty("01020A"));
            Assert.Equal(new byte[] { 0x01, 0x02, 0x0A }, ByteHelper.GetBytesByHexStringsWithoutempty("01020A"));
            Assert.Equal(new byte[] { 0x01, 0xFF }, ByteHelper.GetBytesByHexStrings("01 ff".Split(' ')));
            Assert.Equal(new byte[] { 0x01, 0x02, 0x00, 0x0A }, ByteHelper.GetBytesBySingleString("0102000A"));
            Assert.Equal("0A FF", ByteHelper.ToHexStrFromByte(new byte[] { 0x0A, 0xFF }));
            Assert.Equal("0AFF", ByteHelper.ToHexStrFromByteWithOutEmpty(new byte[] { 0x0A, 0xFF }));
            // ConvertBytesToString gives the same Base64 text as ConvertBytesToBase64string, not
            // hex; ConverterStrToBytes encodes as UTF-8, where é takes the two bytes C3 A9.
            Assert.Equal("AQL/", ByteHelper.ConvertBytesToBase64string(new byte[] { 0x01, 0x02, 0xFF }));
            Assert.Equal("AQL/", ByteHelper.ConvertBytesToString(new List<byte> { 0x01, 0x02, 0xFF }));
            Assert.Equal(new byte[] { 0x61, 0xC3, 0xA9 }, ByteHelper.ConverterStrToBytes("aé"));

            // Text that is not hex gives null from each parser instead of an exception, so callers
            // must check for null.
            Assert.Null(ByteHelper.GetBytesByHexStrings(new[] { "0G" }));
            Assert.Null(ByteHelper.GetBytesByHexStringsWithoutempty("01ZZ"));
            Assert.Null(ByteHelper.GetBytesBySingleString("1X"));
        }

        [Fact]
        public void Crc16OfAModbusFrameInBothByteOrders()
        {
            var frame = new List<byte> { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 };
            // With true as the second argument, only the two CRC bytes come back, low byte first
            // by default; false as the third argument puts the high byte first, and false as the
            // second returns the frame with the CRC appended.
            Assert.Equal(new byte[] { 0x0A, 0x84 }, CRCHelper.AddCRC16ByBytes(frame, true));
            Assert.Equal(new byte[] { 0x84, 0x0A }, CRCHelper.AddCRC16ByBytes(frame, true, false));
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, CRCHelper.AddCRC16ByBytes(frame, false, false));
            Assert.Equal(new byte[] { 0x4B, 0x37 }, CRCHelper.AddCRC16ByString("123456789", true));

            // An empty frame gives two zero bytes whether or not only the CRC is asked for, while
            // a null or empty string gives null.
            Assert.Equal(new byte[] { 0, 0 }, CRCHelper.AddCRC16ByBytes(new List<byte>(), true));
            Assert.Equal(new byte[] { 0, 0 }, CRCHelper.AddCRC16ByBytes(new List<byte>()));
            Assert.Null(CRCHelper.AddCRC16ByString(null));
            Assert.Null(CRCHelper.AddCRC16ByString(string.Empty));
        }

        /// <summary>
        /// Day checks that enums are written as their names, Values checks that a copy does not
        /// share the list, and the nullable Level checks the column type that ToDataTable picks.
        /// </summary>
        class Sample
        {
            public string Name { get; set; }
            public DayOfWeek Day { get; set; }
            public List<int> Values { get; set; }
            public int? Level { get; set; }
        }

        [Fact]
        public void JsonGoesToAndFromFileAndText()
        {
            var path = Path.Combine(Path.GetTempPath(), $"lornerex_{Guid.NewGuid():N}.json");
            var sample = new Sample { Name = "a", Day = DayOfWeek.Friday, Values = new List<int> { 1, 2 } };
            Assert.True(JsonHelper.SerializeToFile(sample, path));
            Assert.Contains("\"Friday\"", File.ReadAllText(path));
            var read = (Sample)JsonHelper.DeserializeFromFile<Sample>(path);
            Assert.Equal(new List<int> { 1, 2 }, read.Values);
            File.Delete(path);
            // Reading a deleted file gives null and writing into a folder that does not exist
            // gives false; neither call throws.
            Assert.Null(JsonHelper.DeserializeFromFile<Sample>(path));
            Assert.False(JsonHelper.SerializeToFile(sample, Path.Combine(path, "missing", "x.json")));

            Assert.Equal(DayOfWeek.Friday, ((Sample)JsonHelper.Deserialize<Sample>(JsonHelper.Serialize(sample))).Day);
            // Malformed JSON also gives null rather than an exception.
            Assert.Null(JsonHelper.Deserialize<Sample>("{not json"));
            // Adding to the copy's list leaves the original at two items, so DeepCopyJson builds
            // new objects instead of sharing references.
            var copy = JsonHelper.DeepCopyJson(sample);
            copy.Values.Add(3);
            Assert.Equal(2, sample.Values.Count);
            Assert.Equal("a", copy.Name);
        }

        [Fact]
        public void FoldersAreCreatedCheckedAndDeleted()
        {
            var name = $"lornerex_dic_{Guid.NewGuid():N}";
            var full = Path.Combine(Environment.CurrentDirectory, name);
            // A plain name is created under the current directory, which is why the checks use the
            // full path; creating it again and deleting it when it is already gone both still
            // return true.
            Assert.True(DicHelper.CreateDic(name));
            Assert.True(DicHelper.CheckDic(full));
            Assert.True(DicHelper.CreateDic(name));
            // CheckFile is false for a path that is a folder.
            Assert.False(DicHelper.CheckFile(full));
            Assert.True(DicHelper.DeleteDic(full));
            Assert.False(DicHelper.CheckDic(full));
            Assert.True(DicHelper.DeleteDic(full));

            // A drive path names a logical drive, then the folders under it, split on '\'.
            var drive = Directory.GetLogicalDrives().Where(d => Path.GetTempPath().StartsWith(d)).OrderBy(d => d.Length).Last();
            var onDrive = Path.Combine(drive, name);
            Assert.True(DicHelper.CreateDic(drive + "\\" + name, true));
            Assert.True(DicHelper.CheckDic(onDrive));
            // Each further segment is created inside the one before it.
            Assert.True(DicHelper.CreateDic(drive + "\\" + name + "\\" + name, true));
            Assert.True(DicHelper.CheckDic(Path.Combine(onDrive, name)));
            DicHelper.DeleteDic(Path.Combine(onDrive, name));
            DicHelper.DeleteDic(onDrive);
            // A first segment that is not a logical drive, or a name with no separator at all,
            // makes the drive form return false.
            Assert.False(DicHelper.CreateDic("nodrive\\" + name, true));
            Assert.False(DicHelper.CreateDic(name, true));
        }

        [Fact]
        public void ExcelTablesRoundTrip()
        {
            var dir = Path.Combine(Path.GetTempPath(), $"lornerex_xl_{Guid.NewGuid():N}");
            Directory.CreateDirectory(dir);
            var table = new DataTable("Meters");
            table.Columns.Add("SN");
            table.Columns.Add("V");
            table.Rows.Add("A1", "12.5");
            table.Rows.Add("B2", "3");
            var xlsx = Path.Combine(dir, "t.xlsx");
            // The first sheet row is read back as column names, and each value comes back as the
            // string it was written as, so 12.5 is compared as text.
            ExcelHelper.TableToExcel(table, xlsx);
            var read = ExcelHelper.ExcelToTable(xlsx);
            Assert.Equal(new[] { "SN", "V" }, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, read.Rows.Count);
            Assert.Equal("B2", read.Rows[1]["SN"]);
            Assert.Equal("12.5", read.Rows[0]["V"]);

            // .xls is read as the older binary format; other extensions give null.
            IWorkbook xls = new HSSFWorkbook();
            var sheet = xls.CreateSheet("s");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("N");
            // The empty second header cell gets a name built from its column index, Columns1.
            sheet.GetRow(0).CreateCell(1).SetCellValue("");
            sheet.CreateRow(1).CreateCell(0).SetCellValue(7);
            sheet.CreateRow(2).CreateCell(0).SetCellValue("");
            // Row 3 is missing altogether and is skipped like the empty row 2.
            sheet.CreateRow(4).CreateCell(0).SetCellValue(8);
            var xlsPath = Path.Combine(dir, "t.xls");
            Assert.True(ExcelHelper.SaveToExcel(xlsPath, xls));
            var fromXls = ExcelHelper.ExcelToTable(xlsPath);
            Assert.Equal("Columns1", fromXls.Columns[1].ColumnName);
            Assert.Equal(new[] { "7", "8" }, fromXls.Rows.Cast<DataRow>().Select(r => r["N"]));
            // .csv is not an Excel extension, so the read gives null; saving into a missing folder
            // gives false.
            File.WriteAllText(Path.Combine(dir, "t.csv"), "N");
            Assert.Null(ExcelHelper.ExcelToTable(Path.Combine(dir, "t.csv")));
            Assert.False(ExcelHelper.SaveToExcel(Path.Combine(dir, "missing", "t.xlsx"), new XSSFWorkbook()));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SheetsAndCellsAreRead()
        {
            IWorkbook book = new XSSFWorkbook();
            var sheet = book.CreateSheet("data");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("head");
            sheet.GetRow(0).CreateCell(1).SetCellValue("flag");
            var row1 = sheet.CreateRow(1);
            row1.CreateCell(0).SetCellValue(42);
            row1.CreateCell(1).SetCellValue(true);
            sheet.CreateRow(3).CreateCell(0).SetCellValue("last");
            sheet.GetRow(3).CreateCell(2).SetCellValue("wide");

            // The header row counts as data and the missing row 2 is skipped.
            var table = ExcelHelper.GetTableBySheet(sheet);
            Assert.Equal("data", table.TableName);
            // Rows 0, 1 and 3 exist, so the table has three rows, and cells are reached by column
            // position.
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("42", table.Rows[1][0]);
            Assert.Equal("last", table.Rows[2][0]);
            // A row wider than the header adds the columns it needs.
            Assert.Equal("wide", table.Rows[2][2]);

            // GetValueType gives the cell's typed value: a double for a numeric cell, a bool for a
            // boolean one, and null when there is no cell.
            Assert.Equal(42.0, ExcelHelper.GetValueType(row1.GetCell(0)));
            Assert.Equal(true, ExcelHelper.GetValueType(row1.GetCell(1)));
            Assert.Null(ExcelHelper.GetValueType(null));
            // Getstringvalue turns the numeric cell into text but gives an empty string for a
            // boolean cell.
            Assert.Equal("42", ExcelHelper.Getstringvalue(row1.GetCell(0)));
            Assert.Equal(string.Empty, ExcelHelper.Getstringvalue(row1.GetCell(1)));
            // GetValue converts to the requested type; a text cell asked for as a number gives 0
            // rather than failing.
            Assert.Equal(42, ExcelHelper.GetValue(row1.GetCell(0), CellType.Numeric));
            Assert.Equal("42", ExcelHelper.GetValue(row1.GetCell(0), CellType.String));
            Assert.Equal(0, ExcelHelper.GetValue(sheet.GetRow(0).GetCell(0), CellType.Numeric));

            // ToDataTable makes one column per public property in declaration order, each column
            // typed like its property, enums included.
            var list = ExcelHelper.ToDataTable(new List<Sample> { new Sample { Name = "x", Day = DayOfWeek.Monday } });
            Assert.Equal(new[] { "Name", "Day", "Values", "Level" }, list.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(DayOfWeek), list.Columns["Day"].DataType);
            // A nullable property gets a column of its underlying type.
            Assert.Equal(typeof(int), list.Columns["Level"].DataType);
            Assert.Equal("x", list.Rows[0]["Name"]);
        }

        [Fact]
        public void LogLinesGoIntoTheHourlyFile()
        {
            // Lines go to Log\TestLog\<day>\<day>_<hour>.log under the application's base folder,
            // the path rebuilt below; an error is written as its exception type and message.
            var log = new LogWriter("TestLog");
            log.RecordLog("first line");
            log.RecordError(new InvalidOperationException("second line"));
            var now = DateTime.Now;
            var file = Path.Combine(AppContext.BaseDirectory, $"Log\\TestLog\\{now:yyyyMMdd}", $"{now:yyyyMMdd_HH}.log");
            var text = File.ReadAllText(file);
            Assert.Contains("first line", text);
            Assert.Contains("InvalidOperationException: second line", text);
        }

        [Fact]
        public void OneInstanceAndNoWifiHere()
        {
            // The test host runs on the same dotnet executable as the dotnet test process that
            // started it, so another instance is found.
            Assert.False(ProgramHelper.JudgeOnly());
            // The NativeWifi stub lists no WLAN interface, so no current address is found and null
            // comes back.
            Assert.Null(WIFIHelper.GetCurrentIPAddress());
        }
    }
}
