/*
 * Holds one reply class, PrintResponse, whose success is a string rather than a bool. Its
 * detailinfo splits entries into detail and errors lists of the same LogisticsResult type.
 */
using System.Collections.Generic;

namespace EltaRia.Data
{
    /// <summary>
    /// 京东打印指令请求、返回类
    /// </summary>
    public class JdCommand
    {
        public class PrintResponse
        {
            public string key { get; set; }
            public string code { get; set; }
            public string success { get; set; }
            public string message { get; set; }
            public string status { get; set; }
            public string content { get; set; }
            public DetailInfo detailinfo { get; set; }

            public class DetailInfo
            {
                public string total { get; set; }
                public List<LogisticsResult> detail { get; set; }
                public List<LogisticsResult> errors { get; set; }
                public string imgdata { get; set; }
                public string imgpath { get; set; }
                public string imgurl { get; set; }
            }
            public class LogisticsResult
            {
                /// <summary>
                /// seq is an int that defaults to 0, and each entry pairs it with a msg instead of
                /// a document ID.
                /// </summary>
                public int seq { get; set; }
                public string msg { get; set; }
            }
        }
     
    }
}
