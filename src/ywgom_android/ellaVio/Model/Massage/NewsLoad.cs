using System.Collections.Generic;
using ellavio.Model.View;

namespace ellavio.Model.Massage
{
    /// <summary>
    /// 头条对象
    /// </summary>
    class NewsLoad
    {
        /// <summary>
        /// 资讯列表
        /// </summary>
        public List<NewsListItem> data { get; set; }

        /// <summary>
        /// 头条列表
        /// </summary>
        public List<NewsListItem> toutiao { get; set; }

        /// <summary>
        /// 图集列表
        /// </summary>
        public List<NewsListItem> tuji { get; set; }

        /// <summary>
        /// 视频列表
        /// </summary>
        public List<NewsListItem> audios { get; set; }

        /// <summary>
        /// 返回状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 当前圈子ID
        /// </summary>
        public string cids { get; set; }

        /// <summary>
        /// 点击的导航栏ID tid=0时候表示发言
        /// </summary>
        public int tid { get; set; }

        /// <summary>
        /// 本次分页最后一条id，下一次分页传过来lastid的值
        /// </summary>
        public int lastid { get; set; }

        /// <summary>
        /// 本次分页最后刷新时间，下一次分页传参lastretime的值
        /// </summary>
        public int lastretime { get; set; }
    }
}
