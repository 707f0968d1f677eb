/*
 * The main window. Its upper part takes one booking, typed in or loaded from a sample, and shows
 * the engine's result; its lower part imports a bookings CSV into a list scored highest risk
 * first, exports that list and saves the CSV templates. Button handlers keep the dialogs and
 * message boxes and hand the chosen path to a method, so the same path runs without a dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace HotelRiskAssistantSoftware
{
    /// <summary>
    /// The window holds all its controls as fields built in their initialisers; the constructor
    /// only places them and wires events. The listed results and the rows of resultList share one
    /// order, and the selection handler depends on that.
    /// </summary>
    internal sealed class MainForm : Form
    {
        /// <summary>
        /// Each pair in the filter is a label and a pattern: CSV files first, then all files.
        /// </summary>
        private const string CsvFilter = "CSV 文件 (*.csv)|*.csv|所有文件 (*.*)|*.*";

        internal readonly TextBox bookingIdBox = new TextBox();
        /// <summary>
        /// All number boxes share a range of 0 to 100000. Setting a Value outside it throws, so
        /// LoadScenario needs samples that fit. Only the ADR box shows two decimal places.
        /// </summary>
        internal readonly NumericUpDown leadTimeInput = NumberInput(0);
        internal readonly NumericUpDown adrInput = NumberInput(2);
        internal readonly NumericUpDown stayNightsInput = NumberInput(0);
        internal readonly NumericUpDown previousCancellationsInput = NumberInput(0);
        internal readonly NumericUpDown bookingChangesInput = NumberInput(0);
        internal readonly NumericUpDown specialRequestsInput = NumberInput(0);
        internal readonly NumericUpDown parkingSpacesInput = NumberInput(0);
        /// <summary>
        /// Each ComboItem pairs the shown text with the code passed to the engine, and SelectedCode
        /// reads the code back.
        /// </summary>
        internal readonly ComboBox depositTypeBox = ComboInput(
            new ComboItem("无押金", "no_deposit"),
            new ComboItem("可退款押金", "refundable"),
            new ComboItem("不可退款押金", "non_refund"));
        /// <summary>
        /// Labels come from RiskEngine.MarketSegmentLabel, the same function the list's segment
        /// column uses, so a code shows the same text in both places. Only these four codes can be
        /// picked or loaded here, although imported files may carry others.
        /// </summary>
        internal readonly ComboBox marketSegmentBox = ComboInput(new[] { "online_ta", "direct", "corporate", "groups" }
            .Select(code => new ComboItem(RiskEngine.MarketSegmentLabel(code), code)).ToArray());
        internal readonly ComboBox customerTypeBox = ComboInput(
            new ComboItem("散客", "transient"),
            new ComboItem("散客团体", "transient_party"),
            new ComboItem("合约客户", "contract"));
        /// <summary>
        /// The value of each template item is the key passed to TemplateCatalog for both the file
        /// name and the content.
        /// </summary>
        internal readonly ComboBox templateBox = ComboInput(
            new ComboItem("标准模板", "standard"),
            new ComboItem("简易模板", "simple"),
            new ComboItem("公开数据集模板 (hotel booking demand)", "hotel_booking_demand"));
        internal readonly Button scoreButton = new Button { Text = "评分" };
        internal readonly Button highButton = new Button { Text = "高风险样例" };
        internal readonly Button mediumButton = new Button { Text = "中风险样例" };
        internal readonly Button lowButton = new Button { Text = "低风险样例" };
        private readonly Button importButton = new Button { Text = "导入 CSV" };
        private readonly Button exportButton = new Button { Text = "导出结果 CSV" };
        private readonly Button saveTemplateButton = new Button { Text = "保存模板" };
        internal readonly Label titleLabel = new Label { Text = "输入订单后点击“评分”。" };
        internal readonly Label riskLabel = new Label { Font = new Font(FontFamily.GenericSansSerif, 26F, FontStyle.Bold) };
        internal readonly Label levelLabel = new Label { Font = new Font(FontFamily.GenericSansSerif, 18F, FontStyle.Bold) };
        internal readonly Label evidenceLabel = new Label();
        internal readonly TextBox factorsBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        internal readonly TextBox recommendationBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        /// <summary>
        /// MultiSelect false keeps SelectedIndices to at most one entry. HideSelection false keeps
        /// the chosen row highlighted after focus moves to another control.
        /// </summary>
        internal readonly ListView resultList = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        /// <summary>
        /// Holds the scored results in the same order as the rows of resultList, so row i shows
        /// listed[i]. ImportCsv replaces it and ExportCsv writes it.
        /// </summary>
        private List<ScoreResult> listed = new List<ScoreResult>();

        public MainForm()
        {
            Text = "酒店订单取消风险助手";
            ClientSize = new Size(1100, 720);
            StartPosition = FormStartPosition.CenterScreen;

            // names and inputs are parallel arrays, and label i sits beside input i. Each row is
            // 30 px lower than the one before, with the input 3 px above its label. For example, i
            // = 10 puts the label at y 315 and the input at y 312, which ends at 336, just above
            // the score button at 346.
            var names = new[] { "订单编号", "提前预订天数", "平均房价 ADR", "入住晚数", "历史取消次数", "订单修改次数", "特殊请求数", "停车位需求", "押金类型", "市场细分", "客户类型" };
            var inputs = new Control[] { bookingIdBox, leadTimeInput, adrInput, stayNightsInput, previousCancellationsInput, bookingChangesInput, specialRequestsInput, parkingSpacesInput, depositTypeBox, marketSegmentBox, customerTypeBox };
            for (int i = 0; i < inputs.Length; i++)
            {
                Place(new Label { Text = names[i] }, 12, 15 + i * 30, 110, 22);
                Place(inputs[i], 130, 12 + i * 30, 200, 24);
            }
            Place(scoreButton, 12, 346, 318, 30);
            Place(highButton, 12, 382, 100, 28);
            Place(mediumButton, 121, 382, 100, 28);
            Place(lowButton, 230, 382, 100, 28);

            Place(titleLabel, 360, 12, 720, 22);
            Place(riskLabel, 360, 36, 150, 48);
            Place(levelLabel, 520, 44, 200, 36);
            Place(evidenceLabel, 360, 90, 720, 40);
            Place(new Label { Text = "风险原因" }, 360, 134, 200, 20);
            Place(factorsBox, 360, 156, 720, 110);
            Place(new Label { Text = "建议" }, 360, 272, 200, 20);
            Place(recommendationBox, 360, 294, 720, 116);

            Place(importButton, 12, 428, 110, 28);
            Place(exportButton, 130, 428, 120, 28);
            Place(templateBox, 380, 430, 300, 24);
            Place(saveTemplateButton, 690, 428, 100, 28);
            Place(resultList, 12, 466, 1076, 242);
            // Anchoring on all four sides makes only the list grow with the window; every other
            // control keeps its fixed position.
            resultList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            foreach (var column in new[] { "订单编号", "风险", "等级", "证据强度", "市场细分", "风险原因", "建议" })
            {
                // The column order here must match the order of sub-items that ImportCsv adds to
                // each row. The two free-text columns get 300 px and the rest get 90 px.
                resultList.Columns.Add(column, column == "风险原因" || column == "建议" ? 300 : 90);
            }

            scoreButton.Click += (sender, e) => ScoreInput();
            highButton.Click += (sender, e) => LoadScenario(ScenarioFactory.High());
            mediumButton.Click += (sender, e) => LoadScenario(ScenarioFactory.Medium());
            lowButton.Click += (sender, e) => LoadScenario(ScenarioFactory.Low());
            importButton.Click += OnImport;
            exportButton.Click += OnExport;
            saveTemplateButton.Click += OnSaveTemplate;
            // The event also fires when the selection is cleared, hence the count check. The index
            // is valid in listed because rows were added in listed order.
            resultList.SelectedIndexChanged += (sender, e) =>
            {
                if (resultList.SelectedIndices.Count > 0) ShowResult(listed[resultList.SelectedIndices[0]]);
            };
        }

        /// <summary>
        /// Reads every input into a BookingSnapshot; a blank booking id is left for Normalize to
        /// turn into "ROW".
        /// </summary>
        private void ScoreInput()
        {
            // The codes come from the combo values, not their shown text. The decimal control
            // values become doubles for the engine.
            ShowResult(RiskEngine.Score(new BookingSnapshot
            {
                BookingId = bookingIdBox.Text,
                LeadTime = (double)leadTimeInput.Value,
                Adr = (double)adrInput.Value,
                StayNights = (double)stayNightsInput.Value,
                PreviousCancellations = (double)previousCancellationsInput.Value,
                BookingChanges = (double)bookingChangesInput.Value,
                SpecialRequests = (double)specialRequestsInput.Value,
                ParkingSpaces = (double)parkingSpacesInput.Value,
                DepositType = SelectedCode(depositTypeBox),
                MarketSegment = SelectedCode(marketSegmentBox),
                CustomerType = SelectedCode(customerTypeBox)
            }));
        }

        /// <summary>
        /// The sample is pushed into the controls and then scored from them. The shown result
        /// therefore comes from what the controls hold, and the user can edit it and score again.
        /// SelectCode throws if a sample code is not among a combo's items.
        /// </summary>
        private void LoadScenario(BookingSnapshot sample)
        {
            bookingIdBox.Text = sample.BookingId;
            leadTimeInput.Value = (decimal)sample.LeadTime;
            adrInput.Value = (decimal)sample.Adr;
            stayNightsInput.Value = (decimal)sample.StayNights;
            previousCancellationsInput.Value = (decimal)sample.PreviousCancellations;
            bookingChangesInput.Value = (decimal)sample.BookingChanges;
            specialRequestsInput.Value = (decimal)sample.SpecialRequests;
            parkingSpacesInput.Value = (decimal)sample.ParkingSpaces;
            SelectCode(depositTypeBox, sample.DepositType);
            SelectCode(marketSegmentBox, sample.MarketSegment);
            SelectCode(customerTypeBox, sample.CustomerType);
            ScoreInput();
        }

        /// <summary>
        /// Shows one result, from the inputs or from the selected list row.
        /// </summary>
        private void ShowResult(ScoreResult result)
        {
            titleLabel.Text = "订单 " + result.Snapshot.BookingId + " 的评分结果";
            // The risk is formatted by the engine's Percent, the same formatting the list and the
            // evidence line use.
            riskLabel.Text = RiskEngine.Percent(result.Risk);
            levelLabel.Text = result.Level;
            levelLabel.ForeColor = result.DisplayColor;
            // The label is built as heading, percent, the evidence label in full-width brackets,
            // then the evidence text. The tests check the start, for example "证据强度：78%（高）".
            evidenceLabel.Text = "证据强度：" + RiskEngine.Percent(result.EvidenceValue) + "（" + result.EvidenceLabel + "）" + result.EvidenceText;
            // Each reason goes on its own line of the box, unlike the list cell, which joins them
            // with spaces.
            factorsBox.Lines = result.Factors.ToArray();
            recommendationBox.Text = result.Recommendation;
        }

        /// <summary>
        /// Scores every booking in the file and lists them highest risk first, each row in its
        /// level's colour. Returns how many were listed; 0 leaves the list empty.
        /// </summary>
        internal int ImportCsv(string path)
        {
            // The whole file is read, split into rows, mapped to snapshots by header and scored.
            // OrderByDescending is stable, so equal risks keep their file order. If the read
            // throws, the assignment never happens and the old list stays as it was.
            listed = CsvTools.ToSnapshots(CsvTools.Parse(File.ReadAllText(path))).Select(RiskEngine.Score).OrderByDescending(r => r.Risk).ToList();
            resultList.Items.Clear();
            foreach (var result in listed)
            {
                // Sub-items follow the column order set in the constructor. Each row takes its
                // level's colour.
                resultList.Items.Add(new ListViewItem(new[]
                {
                    result.Snapshot.BookingId,
                    RiskEngine.Percent(result.Risk),
                    result.Level,
                    RiskEngine.Percent(result.EvidenceValue) + " " + result.EvidenceLabel,
                    RiskEngine.MarketSegmentLabel(result.Snapshot.MarketSegment),
                    string.Join(" ", result.Factors.ToArray()),
                    result.Recommendation
                }) { ForeColor = result.DisplayColor });
            }
            // The count is 0 for an empty file or one with only a header, and the list is then
            // already cleared.
            return listed.Count;
        }

        /// <summary>
        /// Writes the listed results in list order as UTF-8 with a byte-order mark. With nothing
        /// listed it writes no file and returns false.
        /// </summary>
        internal bool ExportCsv(string path)
        {
            // Returning before File.WriteAllText is what keeps any file from being created when
            // nothing is listed.
            if (listed.Count == 0) return false;
            // Each result turns into a keyed record, and ToCsv builds the header from the record
            // keys. UTF8Encoding(true) writes the three-byte preamble, which the importer skips
            // when it reads the file back.
            File.WriteAllText(path, CsvTools.ToCsv(listed.Select(r => r.ToCsvRecord()).ToList()), new UTF8Encoding(true));
            return true;
        }

        internal void SaveTemplate(string path)
        {
            // The template is read from whichever item is selected at call time. This overload
            // writes UTF-8 without a byte-order mark.
            File.WriteAllText(path, TemplateCatalog.GetTemplateCsv(SelectedCode(templateBox)));
        }

        private void OnImport(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = CsvFilter })
            {
                // The && short-circuit runs ImportCsv only after OK, and shows the message only
                // when no rows were scored. Read errors are not caught here.
                if (dialog.ShowDialog(this) == DialogResult.OK && ImportCsv(dialog.FileName) == 0)
                {
                    MessageBox.Show(this, "文件中没有可评分的订单。", Text);
                }
            }
        }

        private void OnExport(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog { Filter = CsvFilter, FileName = "hotel-risk-results.csv" })
            {
                // With nothing listed, the dialog still opens; ExportCsv then declines to write
                // and the message explains why.
                if (dialog.ShowDialog(this) == DialogResult.OK && !ExportCsv(dialog.FileName))
                {
                    MessageBox.Show(this, "列表中没有可导出的评分结果，请先导入 CSV。", Text);
                }
            }
        }

        private void OnSaveTemplate(object sender, EventArgs e)
        {
            // The suggested file name follows the template selected when the button is clicked.
            using (var dialog = new SaveFileDialog { Filter = CsvFilter, FileName = TemplateCatalog.GetTemplateFileName(SelectedCode(templateBox)) })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) SaveTemplate(dialog.FileName);
            }
        }

        private void Place(Control control, int x, int y, int width, int height)
        {
            // SetBounds uses absolute coordinates; no layout panel is involved.
            control.SetBounds(x, y, width, height);
            Controls.Add(control);
        }

        private static NumericUpDown NumberInput(int decimals)
        {
            // Minimum keeps its default of 0, so negative values cannot be entered.
            return new NumericUpDown { Maximum = 100000, DecimalPlaces = decimals };
        }

        private static ComboBox ComboInput(params ComboItem[] items)
        {
            // DropDownList forbids typing, so the selection is always one of the items. Selecting
            // index 0 keeps SelectedItem from being null, which the cast in SelectedCode depends
            // on.
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(items);
            box.SelectedIndex = 0;
            return box;
        }

        private static string SelectedCode(ComboBox box)
        {
            return ((ComboItem)box.SelectedItem).Value;
        }

        private static void SelectCode(ComboBox box, string code)
        {
            // First throws InvalidOperationException when no item has the code. The == comparison
            // is ordinal and case-sensitive.
            box.SelectedItem = box.Items.Cast<ComboItem>().First(item => item.Value == code);
        }
    }
}
