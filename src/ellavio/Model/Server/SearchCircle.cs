using System.Collections.ObjectModel;

namespace ellavio.Model.Server
{
    /// <summary>
    /// 圈子查询结果
    /// </summary>
    public class SearchCircle
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// 圈子列表
        /// </summary>
        public ObservableCollection<ServerCircle> circleList { get; set; }
    }
}
