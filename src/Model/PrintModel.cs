/*
 * Plain record of one print job: logistics number, print date and time, a numeric status, remark,
 * platform value, retry count, remote-edit flag and an optional completion time.
 */
using System;

namespace EltaRia.Model
{
    public class PrintModel
    {
        public int id { get; set; }
        public string state { get; set; }
        public string logistics_no { get; set; }
        public DateTime print_date { get; set; }
        public DateTime print_time { get; set; }
        public int status { get; set; }   //0 初始  1 进行中    2 完成 3 失败
        public string remark { get; set; }
        public int plat_value { get; set; }
        /// <summary>
        /// Nullable, unlike the other dates, so a job can have no completion time.
        /// </summary>
        public DateTime? print_complete_time { get; set; }
        public bool is_update { get; set; }  //是否修改（远程修改）
        public int fail_count { get; set; } //失败次数
    }
}
