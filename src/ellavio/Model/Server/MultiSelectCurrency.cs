using System.ComponentModel;

namespace ellavio.Model.Server
{
    /// <summary>
    /// 多选项（钢厂/品名）
    /// </summary>
    public class MultiSelectCurrency : INotifyPropertyChanged
    {
        private string _img;
        private bool _visible;

        /// <summary>
        /// ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        public string pinyin { get; set; }

        /// <summary>
        /// 首字母
        /// </summary>
        public string zimu { get; set; }

        /// <summary>
        /// 已选择时的删除图标
        /// </summary>
        public string img
        {
            get { return _img; }
            set
            {
                if (_img == value)
                    return;
                _img = value;
                OnPropertyChanged(nameof(img));
            }
        }

        /// <summary>
        /// 是否已选择
        /// </summary>
        public bool visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                OnPropertyChanged(nameof(visible));
            }
        }

        /// <summary>
        /// 原始顺序
        /// </summary>
        public int number { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
