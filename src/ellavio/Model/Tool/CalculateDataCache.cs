using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 建材计算缓存
    /// </summary>
    public class CalculateDataCache
    {
        public CalculateDataCache()
        {
            datas = new List<CalculateData>();
        }

        /// <summary>
        /// 最后更新时间（毫秒）
        /// </summary>
        public long lasttime { get; set; }

        /// <summary>
        /// 总数量
        /// </summary>
        public int totalnum { get; set; }

        /// <summary>
        /// 总重量
        /// </summary>
        public double totalweight { get; set; }

        /// <summary>
        /// 计算记录
        /// </summary>
        public List<CalculateData> datas { get; set; }

        /// <summary>
        /// 转为JSON字符串
        /// </summary>
        public string toJSON()
        {
            return JObject.FromObject(this).ToString();
        }
    }
}
