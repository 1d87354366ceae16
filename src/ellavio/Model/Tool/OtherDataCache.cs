using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 板材/型材/管材计算记录
    /// </summary>
    public class OtherDataCache
    {
        public OtherDataCache()
        {
            standardvalue = new List<string>();
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int no { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string trade { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int num { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public double weight { get; set; }

        /// <summary>
        /// 规格（显示用）
        /// </summary>
        public string standard { get; set; }

        /// <summary>
        /// 规格值
        /// </summary>
        public List<string> standardvalue { get; set; }

        /// <summary>
        /// 规格值以*连接
        /// </summary>
        public string standardvalueFormat()
        {
            return string.Join("*", standardvalue);
        }
    }
}
