using System.ComponentModel;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 规格
    /// </summary>
    public class Standard : INotifyPropertyChanged
    {
        private string _visible;

        /// <summary>
        /// 规格ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string content { get; set; }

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
