namespace HierarchyConverter
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// Turns a flat list of items that name their parent by id into nested collections: an item
    /// converts to the live collection of its children, anything else to the live collection of
    /// the root items.
    /// </summary>
    public class ReverseHierarchyConverter<T, TId> : IValueConverter
        where T : class
    {
        private readonly ObservableCollection<T> roots = new ObservableCollection<T>();
        private readonly Dictionary<T, ObservableCollection<T>> children = new Dictionary<T, ObservableCollection<T>>();
        private readonly Dictionary<T, T> addedParents = new Dictionary<T, T>();
        private Func<T, TId> idSelector;
        private Func<T, TId> parentIdSelector;
        private TId rootParentId;
        private TId removedParentId;
        private IList<T> itemsSource;
        private Func<T, bool> filter;
        private HashSet<T> visible;
        private bool refilling;

        /// <summary>
        /// The flat list of items; setting it refills every collection handed out.
        /// </summary>
        public IList<T> ItemsSource
        {
            get
            {
                return this.itemsSource;
            }
            set
            {
                this.itemsSource = value;
                this.Refill();
            }
        }

        /// <summary>
        /// Shows the items it passes and their ancestors; null shows all.
        /// </summary>
        public Func<T, bool> Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                this.filter = value;
                this.Refill();
            }
        }

        /// <summary>
        /// The ToString() of each item from the root down to the item, joined by "\".
        /// </summary>
        public string GetItemIdPath(T item)
        {
            Dictionary<TId, T> itemsById = this.ItemsById();
            List<string> path = new List<string>();
            for (T current = item; current != null; current = this.ParentOf(itemsById, current))
            {
                path.Insert(0, current.ToString());
            }
            return string.Join("\\", path.ToArray());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            T item = value as T;
            if (item == null)
            {
                return this.roots;
            }

            ObservableCollection<T> collection;
            if (!this.children.TryGetValue(item, out collection))
            {
                collection = new ObservableCollection<T>();
                this.Fill(collection, this.idSelector(item));
                collection.CollectionChanged += (sender, e) => this.OnChildrenChanged(item, e);
                this.children.Add(item, collection);

                IHierarchyAware aware = item as IHierarchyAware;
                if (aware != null)
                {
                    aware.SetChildren(collection, this);
                }
            }
            return collection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected void Initialize(Func<T, TId> idSelector, Func<T, TId> parentIdSelector, TId rootParentId, TId removedParentId)
        {
            this.idSelector = idSelector;
            this.parentIdSelector = parentIdSelector;
            this.rootParentId = rootParentId;
            this.removedParentId = removedParentId;
        }

        private void Refill()
        {
            this.visible = this.filter == null || this.itemsSource == null ? null : this.FindVisible();
            this.Fill(this.roots, this.rootParentId);
            // A copy, since the tree may ask for new collections while these change.
            foreach (KeyValuePair<T, ObservableCollection<T>> pair in this.children.ToArray())
            {
                this.Fill(pair.Value, this.idSelector(pair.Key));
            }
        }

        private void Fill(ObservableCollection<T> collection, TId parentId)
        {
            this.refilling = true;
            collection.Clear();
            if (this.itemsSource != null)
            {
                foreach (T item in this.itemsSource)
                {
                    if (object.Equals(this.ParentIdOf(item), parentId) && (this.visible == null || this.visible.Contains(item)))
                    {
                        collection.Add(item);
                        this.Listen(item);
                    }
                }
            }
            this.refilling = false;
        }

        private HashSet<T> FindVisible()
        {
            Dictionary<TId, T> itemsById = this.ItemsById();
            HashSet<T> found = new HashSet<T>();
            foreach (T item in this.itemsSource.Where(this.filter))
            {
                // Stops at the root or at an ancestor that an earlier match already added.
                T current = item;
                while (current != null && found.Add(current))
                {
                    current = this.ParentOf(itemsById, current);
                }
            }
            return found;
        }

        private Dictionary<TId, T> ItemsById()
        {
            Dictionary<TId, T> itemsById = new Dictionary<TId, T>();
            foreach (T item in this.itemsSource)
            {
                itemsById[this.idSelector(item)] = item;
            }
            return itemsById;
        }

        private T ParentOf(Dictionary<TId, T> itemsById, T item)
        {
            T parent;
            itemsById.TryGetValue(this.ParentIdOf(item), out parent);
            return parent;
        }

        /// <summary>
        /// An item added to a child collection from outside keeps the parent it was added under,
        /// since the selectors cannot set its own parent id.
        /// </summary>
        private TId ParentIdOf(T item)
        {
            T parent;
            return this.addedParents.TryGetValue(item, out parent) ? this.idSelector(parent) : this.parentIdSelector(item);
        }

        private void OnChildrenChanged(T parent, NotifyCollectionChangedEventArgs e)
        {
            if (this.refilling || e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }
            foreach (T item in e.NewItems)
            {
                this.addedParents[item] = parent;
                this.itemsSource.Add(item);
                this.Listen(item);
            }
        }

        private void Listen(T item)
        {
            INotifyPropertyChanged notifier = item as INotifyPropertyChanged;
            if (notifier != null)
            {
                // Removed first, so an item shown again after a refill is listened to once.
                notifier.PropertyChanged -= this.OnItemPropertyChanged;
                notifier.PropertyChanged += this.OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            T item = (T)sender;
            if (!object.Equals(this.parentIdSelector(item), this.removedParentId))
            {
                return;
            }
            this.itemsSource.Remove(item);
            this.addedParents.Remove(item);
            this.roots.Remove(item);
            foreach (ObservableCollection<T> collection in this.children.Values)
            {
                collection.Remove(item);
            }
        }
    }
}
