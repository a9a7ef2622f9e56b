// Stand-in for MaterialSkin's MaterialForm (no registry serves it): a borderless form with the
// FormStyle the main window's designer sets.
using System.Windows.Forms;

namespace MaterialSkin.Controls
{
    public class MaterialForm : Form
    {
        public enum FormStyles
        {
            StatusAndActionBar_None
        }

        public MaterialForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;
        }

        public FormStyles FormStyle { get; set; }
    }
}
