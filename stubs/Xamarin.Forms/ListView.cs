// Stand-in for Xamarin.Forms: ListView (one cell per item, grouping, selection, taps, appearing, pull-to-refresh), cells, templates, menu items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent()
        {
            if (LoadTemplate == null) throw new InvalidOperationException("The DataTemplate has no content.");
            return LoadTemplate();
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public const int DefaultCellHeight = 40;

        protected Cell() { ContextActions = new ElementCollection<MenuItem>(this); }

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        public IList<MenuItem> ContextActions { get; }
        public bool IsAppeared { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler Tapped;

        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);

        public void SendAppearing() { IsAppeared = true; OnAppearing(); }
        public void SendDisappearing() { IsAppeared = false; OnDisappearing(); }
        public void SendTapped() => OnTapped();
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View
        {
            get => view;
            set
            {
                if (ReferenceEquals(view, value)) return;
                if (view != null) RemoveLogicalChild(view);
                view = value;
                if (view != null) AddLogicalChild(view);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public event EventHandler Clicked;

        // What the platform does when the user picks this item.
        public void Activate()
        {
            // Only Clicked is raised, whereas a Xamarin.Forms MenuItem also executes its Command
            // with CommandParameter, and this stub has no Command.
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
        /// <summary>
        /// The order and priority arguments are ignored here, whereas Xamarin.Forms keeps them in
        /// the item's Order and Priority properties.
        /// </summary>
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            if (activated == null) throw new ArgumentNullException(nameof(activated));
            Text = name;
            Icon = icon;
            Clicked += (s, e) => activated();
        }
    }

    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum SeparatorVisibility { Default, None }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) { Group = group; Item = item; }
        public ItemTappedEventArgs(object group, object item, int itemIndex) : this(group, item) { ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; } = -1;
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) : this(selectedItem) { SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; } = -1;
    }

    public sealed class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item) { Item = item; }
        public ItemVisibilityEventArgs(object item, int itemIndex) : this(item) { ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; } = -1;
    }

    // No scrolling surface: a window of VisibleItemCount rows is "on screen"; ItemAppearing/ItemDisappearing follow it (ScrollTo moves it),
    // raised from the main loop once the current work is done.
    public class ListView : View
    {

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild(fresh: true));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild(fresh: true));
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).ReplaceChild(o as Element, n as Element));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).ReplaceChild(o as Element, n as Element));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

        readonly List<Cell> cells = new List<Cell>();
        readonly List<object> items = new List<object>();
        readonly List<object> itemGroups = new List<object>();
        readonly List<Cell> groupHeaders = new List<Cell>();
        readonly List<object> groups = new List<object>();
        readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        readonly HashSet<Cell> appeared = new HashSet<Cell>();
        int firstVisible;

        public ListView() { }
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        BindingBase groupDisplayBinding;
        public BindingBase GroupDisplayBinding { get => groupDisplayBinding; set { groupDisplayBinding = value; Rebuild(fresh: true); } }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        /// <summary>
        /// HasUnevenRows and the separator settings are only stored, because nothing here lays out
        /// or draws rows. RowHeight is read only for the offset that ScrollTo reports.
        /// </summary>
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        /// <summary>
        /// CachingStrategy is only stored: each item keeps its own cell for as long as it stays in
        /// the list, whereas Xamarin.Forms with RecycleElement reuses cells and swaps their
        /// BindingContext.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; set; }

        // Test-facing view of what the list shows.
        public IReadOnlyList<Cell> TemplatedItems => cells;
        public IReadOnlyList<object> Items => items;
        public IReadOnlyList<object> Groups => groups;
        public int VisibleItemCount { get; set; } = 10;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler Refreshing;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        public Cell CellFor(object item)
        {
            int i = IndexOf(item);
            return i < 0 ? null : cells[i];
        }

        int IndexOf(object item)
        {
            if (item == null) return -1;
            for (int i = 0; i < items.Count; i++) if (ReferenceEquals(items[i], item)) return i;
            for (int i = 0; i < items.Count; i++) if (Equals(items[i], item)) return i;
            return -1;
        }

        // A user's tap on the row of this item: selects it, then ItemTapped.
        public void TapItem(object item)
        {
            int i = IndexOf(item);
            if (i < 0) throw new ArgumentException("The item is not in the list.", nameof(item));
            if (!IsEnabled || !cells[i].IsEnabled) return;
            var shownItem = items[i];
            SelectedItem = shownItem;
            cells[i].SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(itemGroups[i], shownItem, i));
        }

        // The user's pull-to-refresh gesture; false when the list does not allow it.
        public bool SendRefreshing()
        {
            if (!IsPullToRefreshEnabled || !IsEnabled || IsRefreshing) return false;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void ScrollTo(object item, ScrollToPosition position, bool animated) => ScrollTo(item, null, position, animated);

        /// <summary>
        /// The group and animated arguments are ignored: the item is searched among all rows and
        /// the window moves at once, whereas Xamarin.Forms uses the group to find the item in a
        /// grouped list and can animate the scroll.
        /// </summary>
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
        {
            int i = IndexOf(item);
            if (i < 0) return;
            int count = Math.Max(1, VisibleItemCount);
            switch (position)
            {
                case ScrollToPosition.Start: firstVisible = i; break;
                case ScrollToPosition.End: firstVisible = i - count + 1; break;
                case ScrollToPosition.Center: firstVisible = i - count / 2; break;
                default:
                    if (i < firstVisible) firstVisible = i;
                    else if (i >= firstVisible + count) firstVisible = i - count + 1;
                    break;
            }
            ClampWindow();
            // Scrolled is raised at once with a vertical offset of firstVisible rows times
            // RowHeight, or times 40 when RowHeight is not positive, so firstVisible 5 with
            // RowHeight -1 gives 200; in Xamarin.Forms the platform raises it as the scroll
            // happens.
            Scrolled?.Invoke(this, new ScrolledEventArgs(0, firstVisible * (RowHeight > 0 ? RowHeight : Cell.DefaultCellHeight)));
            UpdateAppearance();
        }

        void ClampWindow()
        {
            int count = Math.Max(1, VisibleItemCount);
            firstVisible = Math.Max(0, Math.Min(firstVisible, items.Count - count));
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            firstVisible = 0;
            Rebuild(fresh: true);
        }

        /// <summary>
        /// Any change, even a single Add, rebuilds the whole row list on the main loop and keeps
        /// the cells of items that remain, whereas Xamarin.Forms applies each Add, Remove, Move or
        /// Replace to its rows one at a time.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => DeviceLoop.OnMainThread(() => Rebuild(fresh: e.Action == NotifyCollectionChangedAction.Reset && ReferenceEquals(sender, ItemsSource)));

        protected override void OnParentSet()
        {
            base.OnParentSet();
            UpdateAppearance();
        }

        // Makes the cells for the items; keeps the cells of items still there unless fresh.
        void Rebuild(bool fresh)
        {
            foreach (var w in watched) w.CollectionChanged -= OnCollectionChanged;
            watched.Clear();

            var oldCells = new Dictionary<object, Queue<Cell>>(ReferenceEqualityComparer.Instance);
            if (!fresh)
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] == null) continue;
                    if (!oldCells.TryGetValue(items[i], out var q)) oldCells[items[i]] = q = new Queue<Cell>();
                    q.Enqueue(cells[i]);
                }
            var oldHeaders = new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);
            if (!fresh) for (int i = 0; i < groups.Count; i++) if (groups[i] != null) oldHeaders[groups[i]] = groupHeaders[i];
            var previous = cells.ToList();
            var previousHeaders = groupHeaders.ToList();

            cells.Clear(); items.Clear(); itemGroups.Clear(); groups.Clear(); groupHeaders.Clear();
            var source = ItemsSource;
            if (source is INotifyCollectionChanged incc) { incc.CollectionChanged += OnCollectionChanged; watched.Add(incc); }
            if (source != null)
            {
                foreach (var entry in source.Cast<object>().ToList())
                {
                    if (IsGroupingEnabled)
                    {
                        groups.Add(entry);
                        Cell header = entry != null && oldHeaders.TryGetValue(entry, out var h) ? h : CreateGroupHeader(entry);
                        groupHeaders.Add(header);
                        if (entry is INotifyCollectionChanged gc) { gc.CollectionChanged += OnCollectionChanged; watched.Add(gc); }
                        if (entry is IEnumerable groupItems && !(entry is string))
                            foreach (var item in groupItems.Cast<object>().ToList()) AddItem(item, entry, oldCells);
                    }
                    else AddItem(entry, null, oldCells);
                }
            }
            var kept = new HashSet<Cell>(cells.Concat(groupHeaders));
            foreach (var cell in previous.Concat(previousHeaders))
                if (!kept.Contains(cell))
                {
                    if (appeared.Remove(cell))
                    {
                        cell.SendDisappearing();
                        ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext));
                    }
                    RemoveLogicalChild(cell);
                }
            ClampWindow();
            UpdateAppearance();
        }

        void AddItem(object item, object group, Dictionary<object, Queue<Cell>> oldCells)
        {
            Cell cell = null;
            if (item != null && oldCells.TryGetValue(item, out var q) && q.Count > 0) cell = q.Dequeue();
            if (cell == null) cell = CreateCell(item);
            items.Add(item);
            itemGroups.Add(group);
            cells.Add(cell);
        }

        Cell CreateCell(object item)
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
            Cell cell;
            // With no template, the TextCell gets the item's ToString once, at creation, so it
            // does not follow later changes; Xamarin.Forms binds the default cell's Text to the
            // item.
            if (template == null) cell = new TextCell { Text = item?.ToString() };
            else
            {
                var content = template.CreateContent();
                cell = content as Cell;
                if (cell == null)
                {
                    if (content is View v) cell = new ViewCell { View = v };
                    else throw new InvalidOperationException($"The ListView's ItemTemplate must make a Cell, not {content?.GetType().FullName ?? "null"}.");
                }
            }
            cell.BindingContext = item;
            AddLogicalChild(cell);
            return cell;
        }

        Cell CreateGroupHeader(object group)
        {
            // Group headers are always TextCells here, whereas Xamarin.Forms builds them from
            // GroupHeaderTemplate when one is set.
            var cell = new TextCell();
            cell.BindingContext = group;
            if (GroupDisplayBinding != null) cell.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
            else cell.Text = group?.ToString();
            AddLogicalChild(cell);
            return cell;
        }

        // Raises ItemAppearing / ItemDisappearing so that the appeared rows are the window's, when the list is on screen.
        bool updating, updateAgain, appearanceScheduled;

        // Like a render pass: the rows' appearing/disappearing is worked out on the main loop, after the current work.
        internal void UpdateAppearance()
        {
            if (appearanceScheduled) return;
            appearanceScheduled = true;
            DeviceLoop.Post(() => { appearanceScheduled = false; ApplyAppearance(); });
        }

        void ApplyAppearance()
        {
            if (updating) { updateAgain = true; return; }
            updating = true;
            try
            {
                do { updateAgain = false; UpdateAppearanceOnce(); } while (updateAgain);
            }
            finally { updating = false; }
        }

        void UpdateAppearanceOnce()
        {
            var shown = new List<Cell>();
            if (IsShownOnScreen)
            {
                int count = Math.Max(1, VisibleItemCount);
                for (int i = firstVisible; i < Math.Min(items.Count, firstVisible + count); i++) shown.Add(cells[i]);
            }
            var shownSet = new HashSet<Cell>(shown);
            foreach (var cell in appeared.Where(c => !shownSet.Contains(c)).OrderBy(c => cells.IndexOf(c)).ToList())
            {
                if (updateAgain) return;
                appeared.Remove(cell);
                cell.SendDisappearing();
                int i = cells.IndexOf(cell);
                ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(i >= 0 ? items[i] : cell.BindingContext, i));
            }
            foreach (var cell in shown)
            {
                if (updateAgain) return;
                if (!appeared.Add(cell)) continue;
                cell.SendAppearing();
                int i = cells.IndexOf(cell);
                if (i >= 0) ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(items[i], i));
            }
        }
    }
}
