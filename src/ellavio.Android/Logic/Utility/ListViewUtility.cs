/*
 * Tracks roughly the highest list index that has become visible in a ListView, via its
 * ItemAppearing event. The ItemsSource must already be set to an IList<T> when the constructor
 * runs, because the list reference is taken there and used for every lookup.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ellavio.Logic.Utility
{
    class ListViewUtility<T>
    {
        private ListView listView;
        private IList<T> list;
        int _MaxIndex;
        int _MinIndex;
        int _AppersCount = 8;//可见个数

        object _IndexLock = new object();//加锁

        public ListViewUtility(ListView listView)
        {
            this.listView = listView;
            this.listView.ItemAppearing += ListView_ItemAppearing;
            list = (IList<T>)this.listView.ItemsSource;
        }

        void ListView_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {

        }

        void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            T item = (T)e.Item;
            int _Index = list.IndexOf(item);
            lock (_IndexLock)
            {
                // A new higher index raises the mark. An item appearing more than 8 below the mark
                // lowers it by one: with the mark at 20, index 11 appears and the mark becomes 19.
                if (_Index > _MaxIndex)
                {
                    _MaxIndex = _Index;
                }
                else if (_Index < _MaxIndex - _AppersCount)
                {
                    _MaxIndex--;
                }
            }
        }

        public int ApperMaxIndex
        {
            get { return _MaxIndex; }
        }
    }
}
