using System.Collections.Generic;

namespace ellavio.Model.Dynamic
{
    /// <summary>
    /// 动态表
    /// </summary>
    class DynamicMessage
    {
        /// <summary>
        /// 动态ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int uid { get; set; }

        /// <summary>
        /// 圈子ID
        /// </summary>
        public int cid { get; set; }

        /// <summary>
        /// 动态文字
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 图片组 {i:bigImage,t:smallImage}
        /// </summary>
        public string imgs { get; set; }

        /// <summary>
        /// 外部链接
        /// </summary>
        public string link { get; set; }

        /// <summary>
        /// 消息创建时间
        /// </summary>
        public string createtime { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public int isdel { get; set; }

        /// <summary>
        /// 用户头像(没有用户头像时候的默认头像自由产品经理决定，目前后台是0或者1)
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 是否赞过
        /// </summary>
        public bool zan { get; set; }

        /// <summary>
        /// 赞过列表
        /// </summary>
        public List<ZanList> zanlist { get; set; }
    }


    /// <summary>
    /// 赞列表
    /// </summary>
    class ZanList
    {
        /// <summary>
        /// 赞过用户ID
        /// </summary>
        public int uid { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string rzname { get; set; }

        /// <summary>
        /// Time of the like as a long, unlike the string createtime on the message.
        /// </summary>
        public long time { get; set; }

        /// <summary>
        /// 赞过的圈子id
        /// </summary>
        public int cid { get; set; }
    }


    /// <summary>
    /// 发布缓存
    /// </summary>
    class DynamicPublishCache
    {
        /// <summary>
        /// 发布的文字
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 发布的图片
        /// </summary>
        public Dictionary<string,string> Listimg { get; set; }
    }


    /// <summary>
    /// 发布状态对象
    /// </summary>
    class DynamicStateModel
    {
        /// <summary>
        /// 发布返回状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 发布的返回错误消息
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// 发布返回的消息ID
        /// </summary>
        public int did { get; set; }
    }


    /// <summary>
    /// 朋友圈主页大图浏览存储
    /// </summary>
    class ViewBigImage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ViewBigImage()
        {
            // Starts empty, so callers can add URLs without a null check. position indexes into
            // this list.
            urls = new List<string>();
        }

        /// <summary>
        /// 大图下标
        /// </summary>
        public int position { get; set; }

        /// <summary>
        /// 是否显示菜单
        /// </summary>
        public bool ShowDel { get; set; }

        /// <summary>
        /// 大图链接
        /// </summary>
        public List<string> urls { get; set; }
    }
}
