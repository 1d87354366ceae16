using System.ComponentModel;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 省/市
    /// </summary>
    public class Citys : INotifyPropertyChanged
    {
        private string _visible;

        /// <summary>
        /// 省/市ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 省/市名称
        /// </summary>
        public string name { get; set; }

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
