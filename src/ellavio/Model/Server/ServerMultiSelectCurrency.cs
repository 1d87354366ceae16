/*
 * An observable collection of MultiSelectCurrency items that carries its group title, given at
 * construction, so changes to its items raise collection notifications.
 */
using System.Collections.ObjectModel;

namespace ellavio.Model.Server
{
    /// <summary>
    /// 多选分组列表（已选择/未选择）
    /// </summary>
    public class ServerMultiSelectCurrency : ObservableCollection<MultiSelectCurrency>
    {
        public ServerMultiSelectCurrency(string title)
        {
            this.title = title;
        }

        /// <summary>
        /// 分组标题
        /// </summary>
        public string title { get; set; }
    }
}
