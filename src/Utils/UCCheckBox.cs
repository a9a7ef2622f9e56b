using System.Windows.Forms;

namespace EltaRia.Utils
{
    /// <summary>
    /// 菜单项上的复选框
    /// </summary>
    public class UCCheckBox : CheckBox
    {
    }
}
