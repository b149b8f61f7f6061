/*
 * Runs EvmeRix's menu and button jobs in a child Mono process and checks what the window shows and
 * what lands in its SQLite databases. Each test instance gets its own prepared copy of the program
 * folder and deletes it afterwards. Click passes NAME=TEXT arguments to the Driver program and
 * reads back the result.txt it leaves in that folder. Sql then queries the databases in the folder
 * directly. FindOne instead calls the program's own findOne helper through reflection on an
 * in-memory database, so SQL functions defined in EvmeRix can be tested without the window.
 */
using System;
using System.Collections;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Tests.Common;
using Xunit;

namespace EvmeRix.Tests
{
    /// <summary>
    /// EvmeRix's jobs as a user runs them in its window (Home with Index2, clicked through Driver),
    /// each in a copy of the program made ready by run/EvmeRix-setup.py.
    /// </summary>
    public class EvmeRixTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so each test works in a fresh folder, and
        /// Dispose removes it recursively.
        /// </summary>
        readonly string dir = Stub.CopyOfOutput();

        /// <summary>Loaded before SQLite is first used here: System.Data.SQLite registers the
        /// SqliteFun functions of the assemblies loaded by then, as it does in EvmeRix.exe.</summary>
        static readonly Type SqliteBase;

        static EvmeRixTests()
        {
            // Looking the type up through Home's assembly loads that assembly in this process, so
            // it is loaded before the first SQLiteConnection opens; FindOne later reuses this
            // Type.
            SqliteBase = typeof(EvmeRix.form.Home).Assembly.GetType("debugg.SqliteBase");
        }

        public EvmeRixTests()
        {
            // The script path and the folder are quoted so paths with spaces stay single
            // arguments; UseShellExecute is off so python3 is started directly and can be waited
            // on.
            var setup = Process.Start(new ProcessStartInfo("python3",
                "\"" + Path.Combine(Stub.Root, "run", "EvmeRix-setup.py") + "\" \"" + dir + "\"") { UseShellExecute = false });
            setup.WaitForExit();
            // A failed setup stops the test here, before any click runs against a half-prepared
            // folder.
            Assert.Equal(0, setup.ExitCode);
        }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>Types the NAME=TEXT fields, clicks the control or menu item named next to last;
        /// returns the Text of the last one.</summary>
        string Click(params string[] args)
        {
            string output;
            // Every argument is wrapped in quotes, so an empty value such as "textBox1=" still
            // reaches Driver as one argument. The process output becomes the assertion message on
            // a non-zero exit.
            int exit = Stub.RunMono(dir, "EvmeRix.Tests.exe", string.Join(" ", args.Select(a => "\"" + a + "\"")), out output);
            Assert.True(exit == 0, output);
            // Driver writes result.txt in its own base directory, which is dir, since the program
            // runs from the copy.
            return File.ReadAllText(Path.Combine(dir, "result.txt"));
        }

        static string[] Lines(string text)
        {
            // Both CRLF and LF endings are split, so callers can index the same line whatever the
            // form writes; the tests read from index 1 on, skipping the first line.
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        /// <summary>The path in the Windows form the user types (MONO_IOMAP=all reads it).</summary>
        string Windows(params string[] parts)
        {
            // For example, dir "/tmp/x" with parts "BW" and "a.dat" becomes "\tmp\x\BW\a.dat".
            // Every forward slash is turned into a backslash.
            return Path.Combine(new[] { dir }.Concat(parts).ToArray()).Replace('/', '\\');
        }

        object Sql(string database, string sql, params object[] values)
        {
            using (var c = new SQLiteConnection("Data Source=" + Path.Combine(dir, database)))
            {
                c.Open();
                var command = new SQLiteCommand(sql, c);
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Relative to dir; Windows() turns it into the backslash form typed into textBox1.
        /// </summary>
        static readonly string BwData = Path.Combine("BW", "91320102MA1ABCDE2X", "499000000002_V5.dat");

        [Fact]
        public void Debug_DecryptsTheBaiwangDataFileWhereTheProgramLooksForIt()
        {
            string shown = Click("textBox1=" + Windows(BwData), "button1", "label4");
            // The expected copy name is the BWDB folder, then the first day of the current month
            // in yyyyMM01 form, then an underscore and the original file name.
            string copy = "BWDB\\" + DateTime.Now.ToString("yyyyMM") + "01_499000000002_V5.dat";
            long size = new FileInfo(Path.Combine(dir, BwData)).Length;
            Assert.Equal("1: 解密成功：" + copy + "，" + size + "字节", Lines(shown)[1]);
            // The copy's path is converted to forward slashes to read it here; the bytes must
            // match the source file exactly.
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, BwData)), File.ReadAllBytes(Path.Combine(dir, copy.Replace('\\', '/'))));
        }

        [Fact]
        public void Debug_EmptyPathSaysSo_AndClearEmptiesThePath()
        {
            Assert.Equal("路径为空", Lines(Click("textBox1=", "button1", "label4"))[1]);
            // button2 clears textBox1 even after a path was typed.
            Assert.Equal("", Click("textBox1=" + Windows(BwData), "button2", "textBox1"));
        }

        [Fact]
        public void Debug_MissingDataFile_ShowsTheLibrarysErrorCode()
        {
            string missing = Windows("BW", "none_V5.dat");
            // The expected message names the missing file with forward slashes, although it was
            // typed with backslashes.
            Assert.Equal("-2: 数据文件[" + missing.Replace('\\', '/') + "]不存在或无法读取",
                Lines(Click("textBox1=" + missing, "button1", "label4"))[1]);
        }

        [Fact]
        public void Debug_LibraryNotInTheFolder_ShowsAFailure()
        {
            // With the shared library gone, only the "0: " prefix is checked, not the rest of the
            // text.
            File.Delete(Path.Combine(dir, "libRZ_InterFace.so"));
            Assert.StartsWith("0: ", Lines(Click("textBox1=" + Windows(BwData), "button1", "label4"))[1]);
        }

        [Fact]
        public void QueryInvoicingSoftware_ShowsEachFoundWithItsTaxNumbersAndDatabaseFiles()
        {
            // The decrypt click runs first, so the BWDB copy exists; the expected Baiwang line
            // then names that copy as its database.
            Click("textBox1=" + Windows(BwData), "button1", "label4");
            string shown = Click("查询开票软件ToolStripMenuItem", "label4");
            Assert.Equal(new[] {
                "航信： 税号：320102123456789",
                "  320102123456789 开票机号499000000001：" + Windows("HX") + "\\bin\\cc3268.dll",
                "百望：" + Windows("BW") + " 税号：91320102MA1ABCDE2X",
                "  91320102MA1ABCDE2X 开票机号499000000002：" + dir + "\\BWDB\\" + DateTime.Now.ToString("yyyyMM") + "01_499000000002_V5.dat",
                "税务UKey：" + Windows("UK") + " 税号：91110108MA01ABCD3Y",
                "  91110108MA01ABCD3Y 开票机号661000000003：661000000003_UKey.dat（未找到可用数据库）",
            }, Lines(shown).Skip(1));
            // The install path must also be logged, in an info file named after the current day.
            Assert.Contains("百望安装路径：" + Windows("BW"),
                File.ReadAllText(Path.Combine(dir, "Logs", "info-" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt")));
        }

        [Fact]
        public void QueryInvoicingSoftware_NothingInstalled_FindsNone()
        {
            // Removing the registry and every public desktop link leaves all three kinds of
            // invoicing software unfound.
            Directory.Delete(Path.Combine(dir, "registry"), true);
            foreach (string link in Directory.GetFiles(Path.Combine(dir, "Public", "Desktop"))) File.Delete(link);
            Assert.Equal(new[] { "航信：未找到", "百望：未找到", "税务UKey：未找到" },
                Lines(Click("查询开票软件ToolStripMenuItem", "label4")).Skip(1));
        }

        [Fact]
        public void CollectInvoices_CopiesInvoicesFromTheEarliestOn_ListAndDetailLines_AndVoids()
        {
            Assert.Equal("总数：4  采集发票数：3  采集清单数：3  采集明细数：4  采集作废数：1  受影响的行:3",
                Click("采集发票ToolStripMenuItem", "toolStripStatusLabel1"));
            // The earliest invoice in the source is copied with its issue time unchanged.
            Assert.Equal(new DateTime(2019, 3, 5, 10, 0, 0), Sql("collection2.db", "select KPRQ from XXFP where FPHM = @p0", "00000123"));
            // Collected before it was voided: now flagged, with its own void date.
            Assert.Equal("1 0 2020-11-02 09:00:00", Sql("collection2.db",
                "select ZFBZ || ' ' || SENDSTATUS || ' ' || ZFRQ from XXFP where FPHM = @p0", "00000089"));
        }

        [Fact]
        public void CollectInvoices_AllInOneMonth_CopiesTheWholeMonth()
        {
            // These two statements move one month's invoices into the next month and drop
            // everything earlier. Only invoice 00000090 is left, so exactly one invoice is
            // collected.
            Sql("cc3268.dll", "update XXFP set KPRQ = replace(KPRQ, @p0, @p1)", "2020-10-", "2020-11-");
            Sql("cc3268.dll", "delete from XXFP where KPRQ < @p0", "2020-11-01");
            Assert.Contains("采集发票数：1", Click("采集发票ToolStripMenuItem", "toolStripStatusLabel1"));
            Assert.Equal(new DateTime(2020, 11, 20, 14, 0, 0), Sql("collection2.db", "select KPRQ from XXFP where FPHM = @p0", "00000090"));
        }

        [Fact]
        public void CollectInvoices_InTwoBatches_CopiesThroughTheEndDate()
        {
            // 6000 more invoices make two batches over the three months from August 2020.
            Sql("cc3268.dll", "delete from XXFP where KPRQ < @p0", "2020-08-01");
            // The recursive CTE yields i = 1 to 6000, so numbers 10001 to 16000 are inserted, all
            // with one issue time. Together with the one surviving invoice, that makes 6001
            // collected.
            Sql("cc3268.dll", "with recursive n(i) as (select 1 union all select i + 1 from n where i < 6000) " +
                "insert into XXFP (FPZL, FPDM, FPHM, KPRQ) select 's', '3200201131', 10000 + i, @p0 from n", "2020-08-05 10:00:00");
            Assert.Contains("采集发票数：6001", Click("采集发票ToolStripMenuItem", "toolStripStatusLabel1"));
            // The latest invoice is still copied after the large first month, so collection runs
            // on to the end date.
            Assert.Equal(new DateTime(2020, 10, 20, 14, 0, 0), Sql("collection2.db", "select KPRQ from XXFP where FPHM = @p0", "00000090"));
        }

        [Fact]
        public void CollectListLines_CopiesTheListLinesOfInvoicesWithAList()
        {
            Assert.Equal("总数：4  受影响的行:3", Click("采集清单ToolStripMenuItem", "toolStripStatusLabel1"));
            // Only detail rows with MXXH above 0 are counted; these are taken as the list lines of
            // invoice 00004567.
            Assert.Equal(3L, Sql("collection2.db", "select count(*) from XXFP_MX where FPHM = @p0 and MXXH > 0", "00004567"));
        }

        [Fact]
        public void CollectInvoices_IntoTheShippedDatabase_ASecondRunAddsNothing_AndTheSourceStaysAsItIs()
        {
            // The third argument overwrites the prepared database with the shipped one.
            File.Copy(Path.Combine(Stub.Root, "004_debugg", "collection2.db"), Path.Combine(dir, "collection2.db"), true);
            Assert.Equal("总数：4  采集发票数：4  采集清单数：3  采集明细数：5  采集作废数：0  受影响的行:4",
                Click("采集发票ToolStripMenuItem", "toolStripStatusLabel1"));
            Assert.Contains("采集发票数：0  采集清单数：0  采集明细数：0  采集作废数：0",
                Click("采集发票ToolStripMenuItem", "toolStripStatusLabel1"));
            // The target holds 8 detail rows after two runs. The source cc3268.dll still holds its
            // 5, so collecting never deletes from it.
            Assert.Equal(4L, Sql("collection2.db", "select count(*) from XXFP"));
            Assert.Equal(8L, Sql("collection2.db", "select count(*) from XXFP_MX"));
            Assert.Equal(5L, Sql("cc3268.dll", "select count(*) from XXFP_MX"));
        }

        static Hashtable FindOne(string sql, Hashtable values)
        {
            // The overload with a string, string and Hashtable is chosen explicitly. The method is
            // static, so the target is null, and the connection string points at an in-memory
            // database.
            return (Hashtable)SqliteBase.GetMethod("findOne", new[] { typeof(string), typeof(string), typeof(Hashtable) })
                .Invoke(null, new object[] { "Data Source=:memory:", sql, values });
        }

        [Fact]
        public void AddPrefixFun_PadsInvoiceNumbersToEight_AndLeavesLongerOnesAsTheyAre()
        {
            var row = FindOne("select AddPrefixFun(@p) as p, AddPrefixFun(@q) as q",
                new Hashtable { { "@p", "1234" }, { "@q", "123456789" } });
            // A 4-digit number gets four leading zeros; the 9-digit one comes back unchanged.
            Assert.Equal("00001234", row["p"]);
            Assert.Equal("123456789", row["q"]);
        }
    }
}
