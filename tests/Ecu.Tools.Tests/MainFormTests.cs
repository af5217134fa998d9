using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ecu.Tools.Tests
{
    // Each test opens MainForm as Program does, with the stand-in K-line interface on an ECU file of its own.
    public class MainFormTests : IDisposable
    {
        private const string Session = "10 03 = 45 58 54\n";
        /// <summary>
        /// GetTempFileName creates the file, so it already exists before Start writes it. Dispose
        /// deletes it.
        /// </summary>
        private readonly string ecuFile = Path.GetTempFileName();
        private MainForm form;

        private void Start(string ecu)
        {
            File.WriteAllText(ecuFile, ecu ?? "");
            // A null ecu leaves J2534_ECU unset, so no interface is listed. Any other text, even
            // an empty one, becomes an existing ECU file and therefore a listed interface.
            Environment.SetEnvironmentVariable("J2534_ECU", ecu == null ? null : ecuFile);
            form = new MainForm();
            form.Show();
            // Processes the window messages raised by Show before the test inspects any control.
            Application.DoEvents();
        }

        private T Find<T>(string name) where T : Control
        {
            // Single throws unless exactly one control in the whole tree has this name, so a
            // renamed or duplicated control fails the test here.
            return (T)form.Controls.Find(name, true).Single();
        }

        private string Cell(int row, int column)
        {
            return Find<ObjectListView>("objectListView1").Items[row].SubItems[column].Text;
        }

        private void Click(string button, string logEnd)
        {
            // Selects the first listed interface and clears the log, so the wait below sees only
            // this run's text.
            Find<ComboBox>("comboBox1").SelectedIndex = 0;
            Find<Label>("rtb_log").Text = "";
            Find<Button>(button).PerformClick();
            Stopwatch watch = Stopwatch.StartNew();
            // The run counts as finished once the log holds logEnd and btn_Diagnostic is enabled
            // again. Polling gives up after 20 seconds, and the assertion then shows the log.
            while (!(Find<Label>("rtb_log").Text.Contains(logEnd) && Find<Button>("btn_Diagnostic").Enabled) && watch.Elapsed.TotalSeconds < 20)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Contains(logEnd, Find<Label>("rtb_log").Text);
        }

        public void Dispose()
        {
            form.Dispose();
            File.Delete(ecuFile);
        }

        [Fact]
        public void StartListsTheInterfaceAndNumbersTheRows()
        {
            Start(Session);
            // Column 0 is expected to number the eleven rows from 1 to 11.
            Assert.Equal(Enumerable.Range(1, 11).Select(i => i.ToString()), Enumerable.Range(0, 11).Select(i => Cell(i, 0)));
            Assert.Equal("读ECU 制造日期", Cell(1, 1));
            Assert.Equal("尚未校对", Cell(10, 3));
            ComboBox combo = Find<ComboBox>("comboBox1");
            Assert.StartsWith("K-Line stand-in", combo.Text);
            combo.SelectedIndex = 0;
            Assert.True(Find<Button>("btn_Diagnostic").Enabled);
            form.Dispose();

            // With no ECU file, no interface is listed, so the form is expected to log that and
            // disable the combo box.
            Start(null);
            Assert.Equal("No Device Flitered\r\n", Find<Label>("rtb_log").Text);
            Assert.False(Find<ComboBox>("comboBox1").Enabled);
        }

        [Fact]
        public void ReadShowsEachItemByItsKind()
        {
            Start(Session + "1A 8A = 32 30 32 34\n1A 91 = 24 12 31\n1A 80 = 61 1C 00 00\n1A 87 = 00 F1 53 65\n"
                + "1A 84 = 39 30 00 00\n1A 85 = D2 04\n1A 93 = 78 56 34 12\n");
            Click("btn_Diagnostic", "Done");
            // Rows 1 to 9 in order. Row 8 is expected to show NA and Fail, and row 9 to keep its
            // initial result.
            string[] values = { "2024", "2024年12月31日", "02:01", "2023-11-14 22:13:20", "61.7", "1234", "305419896", "NA", "" };
            string[] results = { "Pass", "Pass", "Pass", "Pass", "Pass", "Pass", "Pass", "Fail", "尚未校对" };
            Assert.Equal(values, Enumerable.Range(1, 9).Select(i => Cell(i, 2)));
            Assert.Equal(results, Enumerable.Range(1, 9).Select(i => Cell(i, 3)));
            Assert.True(Find<Button>("btn_readContents").Enabled);
        }

        [Fact]
        public void ReadWithNothingOnTheLineReportsTheHarness()
        {
            Start("\n");
            Click("btn_Diagnostic", "DIAG出错，请检查线束连接");
            Assert.Equal("尚未校对", Cell(1, 3));
        }

        [Fact]
        public void WriteSendsTheCheckedRowsByTheirKind()
        {
            Start(Session);
            Click("btn_Diagnostic", "Done");
            ObjectListView list = Find<ObjectListView>("objectListView1");
            object[] rows = list.Objects.Cast<object>().ToArray();

            // Calls the value column's putter directly, as a committed cell edit would, then
            // refreshes the row so its cells can be read back.
            Action<int, string> edit = (row, text) => { list.GetColumn(2).AspectPutter(rows[row], text); list.RefreshObject(rows[row]); };

            // An incomplete date on row 9 and an empty value on row 10 are both expected to give
            // NA, while the checked row 0 passes.
            edit(9, "2024-5");
            edit(10, "");
            list.Items[0].Checked = true;
            list.Items[9].Checked = true;
            list.Items[10].Checked = true;
            Click("btn_readContents", "Done");
            Assert.Equal(new[] { "Pass", "NA", "NA" }, new[] { Cell(0, 3), Cell(9, 3), Cell(10, 3) });

            // A date with a non-numeric part is still expected to give NA; a number on row 10 is
            // expected to pass.
            edit(9, "2024-x-9");
            edit(10, "1234");
            Click("btn_readContents", "Done");
            Assert.Equal(new[] { "NA", "Pass" }, new[] { Cell(9, 3), Cell(10, 3) });

            edit(9, "2024-5-9");
            edit(10, "4321");
            // Unchecking row 10 keeps 4321 from being sent, so the file keeps the earlier 1234
            // under the same key.
            list.Items[10].Checked = false;
            Click("btn_readContents", "Done");
            Assert.Equal("Pass", Cell(9, 3));
            string[] lines = File.ReadAllLines(ecuFile);
            Assert.Contains("2E 00 17 = 05 24 27", lines);
            Assert.Contains("2E B0 03 = D2 04", lines);
            Assert.Equal(3, lines.Length);
        }
    }
}
