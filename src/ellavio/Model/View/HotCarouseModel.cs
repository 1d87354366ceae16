using System.Collections.Generic;

namespace ellavio.Model.View
{
    /// <summary>
    /// 首页轮播（语音/图片）
    /// </summary>
    public class HotCarouseModel
    {
        /// <summary>
        /// 类型 0语音 1图片轮播
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 列表
        /// </summary>
        public List<NewsListItem> list { get; set; }
    }
}
