// Shared by the stand-ins of AsNum.XFControls.Flip and CarouselView.FormsPlugin's CarouselViewControl:
// one view per item, made from the item template (or the template a DataTemplateSelector picks) with the
// item as BindingContext, made when first shown; the host ContentView shows the view at its position.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace StandIns
{
    internal sealed class ItemViews
    {
        readonly ContentView host;
        readonly Func<IEnumerable> source;
        readonly Func<DataTemplate> template;
        readonly Func<int> position;
        readonly Action<int> setPosition;
        readonly Dictionary<int, View> made = new Dictionary<int, View>();

        public ItemViews(ContentView host, Func<IEnumerable> source, Func<DataTemplate> template, Func<int> position, Action<int> setPosition)
        {
            this.host = host;
            this.source = source;
            this.template = template;
            this.position = position;
            this.setPosition = setPosition;
        }

        public void SourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            Reset();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Reset();

        public void Reset()
        {
            made.Clear();
            Show();
        }

        public List<object> Items() => source()?.Cast<object>().ToList() ?? new List<object>();

        public void Show()
        {
            var items = Items();
            if (items.Count == 0 || template() == null)
            {
                host.Content = null;
                return;
            }
            int p = position();
            if (p < 0 || p >= items.Count)
            {
                setPosition(Math.Max(0, Math.Min(p, items.Count - 1)));   // shows through the position's change
                return;
            }
            host.Content = ViewAt(items, p);
        }

        // The person swipes to the next/previous item (device host, tests); false past either end.
        public bool Swipe(int delta)
        {
            int target = position() + delta;
            if (target < 0 || target >= Items().Count) return false;
            setPosition(target);
            return true;
        }

        public View ViewAt(List<object> items, int index)
        {
            if (made.TryGetValue(index, out var view)) return view;
            var item = items[index];
            var t = template();
            if (t is DataTemplateSelector selector) t = selector.SelectTemplate(item, host);
            var content = t?.CreateContent();
            view = content as View ?? (content as ViewCell)?.View;
            if (view == null) return null;
            view.BindingContext = item;
            made[index] = view;
            return view;
        }
    }
}
