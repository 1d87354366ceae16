/*
 * An observable collection of ServerCircle items that also carries a title, set at construction,
 * so one object serves as both a list section and its header.
 */
using System.Collections.ObjectModel;

namespace ellavio.Model.Server
{
    /// <summary>
    /// 圈子分组列表
    /// </summary>
    public class ServerCircleList : ObservableCollection<ServerCircle>
    {
        public ServerCircleList(string title)
        {
            this.title = title;
        }

        /// <summary>
        /// 分组标题
        /// </summary>
        public string title { get; set; }
    }
}
