/*
 * Dialog that edits the application settings. The constructor lays out seven labelled rows, loads
 * each control from Settings.Default and fills the printer list. Save copies every control back
 * into the settings, saves them and closes the dialog with OK.
 */
using EltaRia.Core;
using EltaRia.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace EltaRia.View
{
    /// <summary>
    /// 系统配置：编辑并保存服务端口、超时、批量打印数量、打印方式和默认打印机
    /// </summary>
    public class FrmSystemConfig : Form
    {
        private readonly NumericUpDown numWsPort = new NumericUpDown { Name = "numWsPort", Minimum = 1, Maximum = 65535 };
        /// <summary>
        /// Timeout runs from 100 to 600000 ms, that is up to ten minutes, in steps of 100.
        /// </summary>
        private readonly NumericUpDown numTimeOunt = new NumericUpDown { Name = "numTimeOunt", Minimum = 100, Maximum = 600000, Increment = 100 };
        private readonly NumericUpDown numTaskLogisticsCount = new NumericUpDown { Name = "numTaskLogisticsCount", Minimum = 1, Maximum = 1000 };
        private readonly CheckBox chkIsRunPreviewPrint = new CheckBox { Name = "chkIsRunPreviewPrint", Text = "先预览再打印" };
        private readonly CheckBox chkIsUsePDFPrint = new CheckBox { Name = "chkIsUsePDFPrint", Text = "PDF 直接打印" };
        private readonly CheckBox chkIsCacheLocalFile = new CheckBox { Name = "chkIsCacheLocalFile", Text = "缓存模板图片到本地" };
        private readonly ComboBox cmbDefaultPrinter = new ComboBox { Name = "cmbDefaultPrinter", DropDownStyle = ComboBoxStyle.DropDownList };

        public FrmSystemConfig()
        {
            Text = "系统配置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 330);
            AddRow(0, "服务端口", numWsPort);
            AddRow(1, "打印超时(毫秒)", numTimeOunt);
            AddRow(2, "每批打印数量", numTaskLogisticsCount);
            AddRow(3, "", chkIsRunPreviewPrint);
            AddRow(4, "", chkIsUsePDFPrint);
            AddRow(5, "", chkIsCacheLocalFile);
            AddRow(6, "默认打印机", cmbDefaultPrinter);
            var btnSave = new Button { Name = "btnSave", Text = "保存", Location = new Point(140, 285) };
            btnSave.Click += (sender, e) => Save();
            Controls.Add(btnSave);
            AcceptButton = btnSave;

            var settings = Settings.Default;
            // Setting Value outside a control's Minimum–Maximum throws
            // ArgumentOutOfRangeException, so each stored setting must lie in its range; for
            // example, TimeOunt must be at least 100.
            numWsPort.Value = settings.WsPort;
            numTimeOunt.Value = settings.TimeOunt;
            numTaskLogisticsCount.Value = settings.TaskLogisticsCount;
            chkIsRunPreviewPrint.Checked = settings.IsRunPreviewPrint;
            chkIsUsePDFPrint.Checked = settings.IsUsePDFPrint;
            chkIsCacheLocalFile.Checked = settings.IsCacheLocalFile;
            // The empty first item stands for no default printer.
            cmbDefaultPrinter.Items.Add("");
            cmbDefaultPrinter.Items.AddRange(PrinterHelper.GetPrintList().ToArray());
            // A saved printer that is no longer installed is still added, so it shows as selected
            // and is kept on the next save.
            if (!cmbDefaultPrinter.Items.Contains(settings.DefaultPrinter))
            {
                cmbDefaultPrinter.Items.Add(settings.DefaultPrinter);
            }
            cmbDefaultPrinter.SelectedItem = settings.DefaultPrinter;
        }

        private void AddRow(int row, string caption, Control control)
        {
            // Rows are 37 pixels apart, and labels sit 3 pixels lower than their controls so the
            // text lines up. Row 6 puts its control at y = 242, above the Save button at 285.
            Controls.Add(new Label { Text = caption, Location = new Point(20, 23 + row * 37), AutoSize = true });
            control.Location = new Point(140, 20 + row * 37);
            control.Width = 190;
            Controls.Add(control);
        }

        private void Save()
        {
            var settings = Settings.Default;
            // The spin boxes have no decimal places, so the int cast loses nothing.
            settings.WsPort = (int)numWsPort.Value;
            settings.TimeOunt = (int)numTimeOunt.Value;
            settings.TaskLogisticsCount = (int)numTaskLogisticsCount.Value;
            settings.IsRunPreviewPrint = chkIsRunPreviewPrint.Checked;
            settings.IsUsePDFPrint = chkIsUsePDFPrint.Checked;
            settings.IsCacheLocalFile = chkIsCacheLocalFile.Checked;
            // No selection saves an empty name, the same as picking the blank item.
            settings.DefaultPrinter = (string)cmbDefaultPrinter.SelectedItem ?? "";
            // Settings reassigns every property on SettingsSaving, so values still at their
            // default are written too.
            settings.Save();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
