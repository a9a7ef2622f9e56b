/*
 * Holds a printer's paper width and height as two floats.
 */
namespace EltaRia.View
{
    /// <summary>
    /// 打印机纸张尺寸，存于 App_Data\Printer\打印机名.json（UTF-16）
    /// </summary>
    public class PrintPropertyConfig
    {
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
