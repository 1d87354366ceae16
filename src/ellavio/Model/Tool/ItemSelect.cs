using System.ComponentModel;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 属性选项
    /// </summary>
    public class ItemSelect : INotifyPropertyChanged
    {
        private string _visible;

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string value { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 是否选中 "true"/"false"
        /// </summary>
        public string visible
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

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
