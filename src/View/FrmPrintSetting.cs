/*
 * Loads a printer's saved paper size into two spin boxes when its file exists. On Save it writes
 * them back as a PrintPropertyConfig and closes the dialog with OK.
 */
using EltaRia.Core;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace EltaRia.View
{
    /// <summary>
    /// 打印首选项：设置打印机的纸张宽高（毫米），保存为 App_Data\Printer\打印机名.json（UTF-16）
    /// </summary>
    public class FrmPrintSetting : Form
    {
        private readonly string file;
        /// <summary>
        /// Both fields allow 0 to 2000 with one decimal place.
        /// </summary>
        private readonly NumericUpDown numWidth = new NumericUpDown { Name = "numWidth", Location = new Point(120, 20), Maximum = 2000, DecimalPlaces = 1 };
        private readonly NumericUpDown numHeight = new NumericUpDown { Name = "numHeight", Location = new Point(120, 55), Maximum = 2000, DecimalPlaces = 1 };

        public FrmPrintSetting(string printerName)
        {
            // The printer name becomes the file name, giving one file per printer.
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Printer", printerName + ".json");
            Text = "打印首选项 - " + printerName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(280, 140);
            var btnSave = new Button { Name = "btnSave", Text = "保存", Location = new Point(100, 95) };
            btnSave.Click += (sender, e) => Save();
            Controls.AddRange(new Control[]
            {
                new Label { Text = "纸张宽度(mm)", Location = new Point(20, 22), AutoSize = true }, numWidth,
                new Label { Text = "纸张高度(mm)", Location = new Point(20, 57), AutoSize = true }, numHeight,
                btnSave
            });
            AcceptButton = btnSave;
            if (File.Exists(file))
            {
                // Read with Encoding.Unicode to match Save. Stored values must lie between 0 and
                // 2000, because setting Value outside that range throws
                // ArgumentOutOfRangeException.
                var config = JsonUtils.DeJson<PrintPropertyConfig>(File.ReadAllText(file, Encoding.Unicode));
                numWidth.Value = (decimal)config.Width;
                numHeight.Value = (decimal)config.Height;
            }
        }

        private void Save()
        {
            // Creates the App_Data\Printer folder on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Values go from decimal to float, so a value such as 210.1 is stored as the nearest
            // float.
            var config = new PrintPropertyConfig { Width = (float)numWidth.Value, Height = (float)numHeight.Value };
            File.WriteAllText(file, JsonUtils.ToJson(config), Encoding.Unicode);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
