using System;

namespace EltaRia.Interface
{
    /// <summary>
    /// 爱库存请求
    /// </summary>
    public class AkcRequest
    {
        /// <summary>
        /// 电子面单的不带Base64编码的XML
        /// </summary>
        public string mxEctData { get; set; }

        /// <summary>
        /// 所有额外接口要求的参数其非低码参数模板：来自模板设计器-insight-data:
        /// 1、变量系统默认参数：系统底层自动会带的公共系统参数，例如：店铺名称、客服电话、单据打印日期等。
        /// 2、变量自定义参数：您创建的自定义变量关联的参数数据，例如：wlDateTime返回wl://getCodeLoopConf?page0_ES_WBN=2254901230493&page0_ES_LPN=93248829234（其中page0_ES_WBN和page0_ES_LPN是您在变量里配置的自定义参数名称）；
        /* 例如： "params": {
          	"page0_ES_WBN":"2254901230493"
          } */
        /// </summary>
        public string @params { get; set; }

        /// <summary>
        /// [业务自定义json串]
        ///
        /// 类型：JSON对象
        ///
        /// 非必须
        ///
        /// 例如：
        /// {
        ///   "gdType":"2",
        ///   "sort":[],
        ///   "printMode":4
        /// }
        /// </summary>
        public Object customData { get; set; }

        /// <summary>
        /// 标准模板
        ///
        /// 仅标准模板必填，非标准模板设置无效
        ///
        /// 类型：字符串
        ///
        /// 必填（如果templateInfo未设置）
        /// </summary>
        public String templateUrl { get; set; }
    }
}
