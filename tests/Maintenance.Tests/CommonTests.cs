/*
 * Tests the shared helpers of Comm and IniFile: tax rounding by code, postcode formatting, comma
 * lists, form helpers, the error log, and reading and writing the ini file, including the colour
 * taken from it. Each test that touches the app path or the ini file uses a fresh temporary
 * folder. Folders keeps the run serial, so the process-wide app path and ini path do not shift
 * under a running test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BELLERO.Common;
using Xunit;

namespace Maintenance.Tests
{
    public class CommTests
    {
        /// <summary>
        /// Each case multiplies the sale by 8 and expects the rounded product counted in hundreds.
        /// For example, 1234 × 8 = 9872: code 1 rounds that to 9900, giving 99, and code 5 cuts it
        /// to 9000, giving 90.
        /// </summary>
        [Theory]
        [InlineData(1234, 1, 99)]   // 四捨五入-100円: 9872 -> 9900
        [InlineData(1231, 1, 98)]   // 9848 -> 9800
        [InlineData(1234, 2, 98)]   // 切り捨て-100円
        [InlineData(1226, 3, 99)]   // 切り上げ-100円: 9808 -> 9900
        [InlineData(1225, 3, 98)]   // 9800 stays
        [InlineData(1234, 4, 100)]  // 四捨五入-1000円: 9872 -> 10000
        [InlineData(1234, 5, 90)]   // 切り捨て-1000円
        [InlineData(1001, 6, 90)]   // 切り上げ-1000円: 8008 -> 9000
        [InlineData(-1234, 1, -99)] // a negative sale rounds by its size
        public void GetTaxRoundsByItsCode(int uriage, int marume, int tax)
        {
            Assert.Equal(tax, Comm.GetTax(uriage, 8, marume));
        }

        [Fact]
        public void GetTaxRefusesAnUnknownCode()
        {
            // Assert.Throws matches the exact type, so code 7 must raise a plain Exception and not
            // a subclass.
            Assert.Throws<Exception>(() => Comm.GetTax(1234, 8, 7));
        }

        [Fact]
        public void PostcodesComeAsThreeAndFour()
        {
            // Surrounding spaces and a misplaced hyphen are dropped before the three-and-four
            // split. Input too short to split, such as "12-", comes back unchanged.
            Assert.Equal("123-4567", Comm.FormatPost(" 1234567 "));
            Assert.Equal("123-4567", Comm.FormatPost("1234-567"));
            Assert.Equal("12-", Comm.FormatPost("12-"));
            // The M form puts the postal mark before the same result, and blank input gives an
            // empty string with no mark.
            Assert.Equal("〒123-4567", Comm.FormatPostM("1234567"));
            Assert.Equal("〒12-", Comm.FormatPostM("12-"));
            Assert.Equal("", Comm.FormatPostM(" "));
        }

        [Fact]
        public void CommaListsReadBackWhatIsWritten()
        {
            Assert.Equal("3,-20,100", Comm.ToStringValue(3, -20, 100));
            // GetNumValue counts from zero, so index 1 reads -20. An index past the last item
            // raises IndexOutOfRangeException rather than giving a default.
            Assert.Equal(-20, Comm.GetNumValue(Comm.ToStringValue(3, -20, 100), 1));
            Assert.Throws<IndexOutOfRangeException>(() => Comm.GetNumValue("3", 1));
        }

        [Fact]
        public void FormHelpersFollowTheirRules()
        {
            // Indeterminate counts as unchecked.
            Assert.False(Comm.CheckState2Bool(CheckState.Indeterminate));
            Assert.True(Comm.CheckState2Bool(Comm.Bool2CheckState(true)));
            Form form = new Form();
            Panel panel = new Panel();
            Label label = new Label();
            panel.Controls.Add(label);
            form.Controls.Add(panel);
            // ParentForm climbs through the panel to reach the form, and a control never placed on
            // a form gives null.
            Assert.Same(form, Comm.ParentForm(label));
            Assert.Null(Comm.ParentForm(new Label()));
        }

        [Fact]
        public void WriteLogAppendsTimestampedLinesToErrorLog()
        {
            // A fresh folder makes Error.LOG start empty, so exactly the two written lines are
            // counted.
            string folder = Folders.New();
            Comm.SetAppPath(folder);
            Comm.WriteLog("first");
            Comm.WriteLog("second");
            string[] lines = File.ReadAllText(Path.Combine(folder, "Error.LOG")).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            // Each entry is framed by five asterisks and holds a timestamp ending in Z, a colon
            // and the message, followed by a trailing space. The second call's line lands after
            // the first.
            Assert.Matches(@"^\*\*\*\*\* \d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ:second \*\*\*\*\* $", lines[1]);
        }
    }

    public class IniFileTests
    {
        static readonly string Ini;

        /// <summary>
        /// Runs once before any test of the class. The ini folder is made before the path is fixed,
        /// and Ini names the file that the later tests read and delete.
        /// </summary>
        static IniFileTests()
        {
            // IniFile fixes its path from the app path on first use.
            string folder = Folders.New();
            Directory.CreateDirectory(Path.Combine(folder, "ini"));
            Comm.SetAppPath(folder);
            IniFile.CheckIniFile();
            Ini = Path.Combine(folder, "ini", "Talsarel.ini");
        }

        [Fact]
        public void WrittenValuesReadBackAndMissingOnesGiveTheDefault()
        {
            // Starting with no file, CheckIniFile reports it missing, and reads fall back to the
            // default until the first write creates it.
            File.Delete(Ini);
            Assert.False(IniFile.CheckIniFile());
            Assert.Equal("none", IniFile.GetIniString("DB", "SERVER", "none"));
            Assert.True(IniFile.WriteIniString("DB", "SERVER", "(local)"));
            Assert.True(IniFile.CheckIniFile());
            Assert.True(IniFile.WriteIniString("DB", "NAME", "整備"));
            Assert.True(IniFile.WriteIniString("OTHER", "SERVER", "x"));
            // Lower-case names match the existing section and key, so this overwrites SERVER in
            // place, and the file keeps the spelling that was written first.
            Assert.True(IniFile.WriteIniString("db", "server", "host"));
            Assert.Equal("host", IniFile.GetIniString("DB", "SERVER", "none"));
            Assert.Equal("整備", IniFile.GetIniString("DB", "NAME", "none"));
            // An absent key in a present section and an absent section both give the default.
            Assert.Equal("none", IniFile.GetIniString("DB", "USER", "none"));
            Assert.Equal("none", IniFile.GetIniString("NONE", "SERVER", "none"));
            // New keys go at the end of their section and new sections at the end of the file.
            // Lines end in CRLF, and the non-ASCII value survives the round trip.
            Assert.Equal("[DB]\r\nSERVER=host\r\nNAME=整備\r\n[OTHER]\r\nSERVER=x\r\n", File.ReadAllText(Ini));
        }

        [Fact]
        public void GetIniStringCutsToItsBuffer()
        {
            IniFile.WriteIniString("LONG", "VALUE", new string('x', 300));
            // 300 characters are written and 255 are read back: the read stops at its buffer size
            // without an error.
            Assert.Equal(new string('x', 255), IniFile.GetIniString("LONG", "VALUE", ""));
        }

        [Fact]
        public void GenkaColorComesFromSeikyuAmikake()
        {
            // With no file, the colour is the fixed 200,230,255 default. An empty value, or one
            // with fewer than three parts, falls back to the window colour instead.
            File.Delete(Ini);
            Assert.Equal(Color.FromArgb(200, 230, 255), Comm.GetGenkaColor());
            IniFile.WriteIniString("SEIKYU", "AMIKAKE", "10,20,30");
            Assert.Equal(Color.FromArgb(10, 20, 30), Comm.GetGenkaColor());
            IniFile.WriteIniString("SEIKYU", "AMIKAKE", "");
            Assert.Equal(Color.FromKnownColor(KnownColor.Window), Comm.GetGenkaColor());
            IniFile.WriteIniString("SEIKYU", "AMIKAKE", "10,20");
            Assert.Equal(Color.FromKnownColor(KnownColor.Window), Comm.GetGenkaColor());
        }
    }
}
