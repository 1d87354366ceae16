using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 属性选择页参数
    /// </summary>
    public class ItemSelectModel
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 已选位置
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 选项
        /// </summary>
        public List<ItemSelect> list { get; set; }
    }
}
