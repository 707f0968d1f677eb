/*
 * One test for each job of the program, run through Program and MainForm as a user reaches them,
 * plus the harmless-mistake paths of import and export. Forms need a display, so these run under
 * xvfb-run; tests run one at a time because Windows Forms is not shared across threads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HotelRiskAssistantSoftware.Tests
{
    /// <summary>
    /// Each test opens a fresh form and calls its internal members as the buttons would.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void SelfTestThroughProgramMainReturnsZero()
        {
            // SelfTest runs through Main without Application.Run, and 0 means all its checks
            // passed.
            Assert.Equal(0, Program.Main(new[] { "--self-test" }));
        }

        [Fact]
        public void ScoreButtonScoresTheTypedBookingAndABlankIdScoresAsRow()
        {
            using (var form = Open())
            {
                // A whitespace id is left to Normalize, which names the booking "ROW". The indexes
                // pick non_refund, corporate and transient.
                form.bookingIdBox.Text = "  ";
                form.leadTimeInput.Value = 40;
                form.adrInput.Value = 150.5m;
                form.stayNightsInput.Value = 3;
                form.bookingChangesInput.Value = 1;
                form.specialRequestsInput.Value = 1;
                form.depositTypeBox.SelectedIndex = 2;
                form.marketSegmentBox.SelectedIndex = 2;
                form.customerTypeBox.SelectedIndex = 0;
                form.scoreButton.PerformClick();

                // 18 + 15 (lead time) + 18 (non_refund) - 8 (corporate) + 6 (transient) = 49.
                Assert.Equal("49%", form.riskLabel.Text);
                Assert.Equal("中风险", form.levelLabel.Text);
                // This is the medium level's colour, and it is compared as ARGB because Color
                // equality also compares names.
                Assert.Equal(Color.FromArgb(179, 119, 34).ToArgb(), form.levelLabel.ForeColor.ToArgb());
                Assert.StartsWith("证据强度：78%（高）", form.evidenceLabel.Text);
                Assert.Equal(3, form.factorsBox.Lines.Length);
                Assert.Contains("ROW", form.titleLabel.Text);
                Assert.StartsWith("建议发送入住确认提醒", form.recommendationBox.Text);
            }
        }

        [Fact]
        public void SampleButtonsLoadAndScoreTheThreeSamples()
        {
            using (var form = Open())
            {
                // Each sample click replaces every input and scores again, so the three checks run
                // in sequence on one form.
                form.highButton.PerformClick();
                Assert.Equal("BK-HIGH", form.bookingIdBox.Text);
                Assert.Equal("95% 高风险", form.riskLabel.Text + " " + form.levelLabel.Text);
                Assert.Equal(4, form.factorsBox.Lines.Length);
                form.mediumButton.PerformClick();
                Assert.Equal("45% 中风险", form.riskLabel.Text + " " + form.levelLabel.Text);
                form.lowButton.PerformClick();
                Assert.Equal("5% 低风险", form.riskLabel.Text + " " + form.levelLabel.Text);
            }
        }

        [Fact]
        public void ImportListsEveryRowHighestRiskFirstAndShowsTheSelectedRow()
        {
            using (var form = Open())
            {
                // The catalog's public-dataset template holds three bookings with blank ids, so
                // ROW numbers follow file order. The list then sorts them by risk: 95, 49, 5.
                var path = TempFile(TemplateCatalog.GetTemplateCsv("hotel_booking_demand"));
                Assert.Equal(3, form.ImportCsv(path));

                var rows = form.resultList.Items.Cast<System.Windows.Forms.ListViewItem>().ToList();
                Assert.Equal(new[] { "ROW-1", "ROW-3", "ROW-2" }, rows.Select(r => r.Text));
                Assert.Equal(new[] { "95%", "49%", "5%" }, rows.Select(r => r.SubItems[1].Text));
                Assert.Equal(new[] { "Groups", "Online TA", "Direct" }, rows.Select(r => r.SubItems[4].Text));
                Assert.Equal(Color.FromArgb(181, 68, 54).ToArgb(), rows[0].ForeColor.ToArgb());

                // Selecting a row raises SelectedIndexChanged. Index 1 maps to listed[1], which is
                // ROW-3.
                rows[1].Selected = true;
                Assert.Equal("49%", form.riskLabel.Text);
                Assert.Contains("ROW-3", form.titleLabel.Text);

                // A second import replaces the list. "Complementary" is lowercased by normalising
                // and has no label, so its code is shown.
                Assert.Equal(1, form.ImportCsv(TempFile("booking_id,market_segment\r\nC-1,Complementary")));
                Assert.Equal("complementary", form.resultList.Items[0].SubItems[4].Text);
            }
        }

        [Fact]
        public void ImportOfAFileWithNoBookingsLeavesTheListEmpty()
        {
            using (var form = Open())
            {
                // The first import fills the list, so the header-only file proves that old rows
                // are removed. An entirely empty file also yields 0.
                form.ImportCsv(TempFile(TemplateCatalog.GetTemplateCsv("simple")));
                Assert.Equal(0, form.ImportCsv(TempFile("booking_id,lead_time,adr\r\n")));
                Assert.Empty(form.resultList.Items);
                Assert.Equal(0, form.ImportCsv(TempFile("")));
            }
        }

        [Fact]
        public void ExportWritesEveryListedResultInListOrderAndImportsBack()
        {
            using (var form = Open())
            {
                form.ImportCsv(TempFile(TemplateCatalog.GetTemplateCsv("hotel_booking_demand")));
                var path = TempFile("");
                Assert.True(form.ExportCsv(path));

                var bytes = File.ReadAllBytes(path);
                // These three bytes are the UTF-8 byte-order mark written by ExportCsv.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
                var lines = File.ReadAllLines(path, Encoding.UTF8);
                Assert.Equal("\"booking_id\",\"risk_percent\",\"risk_level\",\"evidence_strength_percent\",\"lead_time\",\"adr\",\"stay_nights\",\"previous_cancellations\",\"booking_changes\",\"special_requests\",\"parking_spaces\",\"deposit_type\",\"market_segment\",\"customer_type\",\"risk_factors\",\"recommendation\"", lines[0]);
                // One header line plus the three results gives four lines.
                Assert.Equal(4, lines.Length);
                Assert.StartsWith("\"ROW-1\",\"95\",\"高风险\",\"92\",\"160\",\"240\",\"6\",\"0\",\"0\",\"0\",\"0\",\"no_deposit\",\"groups\",\"transient\",\"提前预订超过 90 天", lines[1]);

                // Importing the export back works because its header names are among the import
                // aliases; the order is unchanged.
                Assert.Equal(3, form.ImportCsv(path));
                Assert.Equal(new[] { "ROW-1", "ROW-3", "ROW-2" }, form.resultList.Items.Cast<System.Windows.Forms.ListViewItem>().Select(r => r.Text));
            }
        }

        [Fact]
        public void ExportWithNothingListedWritesNoFile()
        {
            using (var form = Open())
            {
                // A random name in the temp folder means any file found afterwards can only come
                // from ExportCsv.
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
                Assert.False(form.ExportCsv(path));
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public void SaveTemplateWritesTheChosenCatalogTemplateWhichImportsBack()
        {
            using (var form = Open())
            {
                // Index 1 is the "simple" template, which holds three bookings.
                form.templateBox.SelectedIndex = 1;
                var path = TempFile("");
                form.SaveTemplate(path);
                Assert.Equal(TemplateCatalog.GetTemplateCsv("simple"), File.ReadAllText(path));
                Assert.Equal(3, form.ImportCsv(path));
            }
        }

        /// <summary>
        /// Shows the window as Program does, since buttons only click and rows only select on a
        /// shown form.
        /// </summary>
        private static MainForm Open()
        {
            var form = new MainForm();
            form.Show();
            return form;
        }

        private static string TempFile(string text)
        {
            // GetTempFileName creates an empty file, and the given text then overwrites it.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }
    }
}
