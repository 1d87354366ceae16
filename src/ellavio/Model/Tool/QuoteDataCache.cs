using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 报价单缓存
    /// </summary>
    public class QuoteDataCache
    {
        public QuoteDataCache()
        {
            datas = new List<Quotedata>();
        }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int uid { get; set; }

        /// <summary>
        /// 公司
        /// </summary>
        public string company { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 报价单模板
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 报价记录
        /// </summary>
        public List<Quotedata> datas { get; set; }

        /// <summary>
        /// 转为JSON字符串
        /// </summary>
        public string toJSON()
        {
            return JObject.FromObject(this).ToString();
        }
    }
}
