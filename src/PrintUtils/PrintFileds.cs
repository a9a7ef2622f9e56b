/*
 * Static printing state shared across the program: a busy flag, a printer type and labels for the
 * four status values listed on PrintModel.status.
 */
using EltaRia.Core;
using Spire.Pdf;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Printing;

namespace EltaRia.PrintUtils
{
    internal class PrintFileds
    {
        public static short Print_Flag = 0;   //打印状态  0 空闲      1 打印中
        public static readonly string PRINT_TYPE = "";    //打印机类型
        public static readonly string[] PRINT_STATUS = new string[] { "初始", "进行中", "完成", "失败" };
    }
}
