using System.Collections.Generic;

namespace ellavio.Model.View
{
    /// <summary>
    /// 语音播放列表
    /// </summary>
    public class ViocePlayList
    {
        /// <summary>
        /// 当前播放位置
        /// </summary>
        public int position { get; set; }

        /// <summary>
        /// 播放列表
        /// </summary>
        public List<NewsListItem> list { get; set; }
    }
}
