// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): Conductor<T> with its Collection.AllActive and
// Collection.OneActive conductors, screens that own and activate child view models. Written from
// the application's calls.
namespace Caliburn.Micro
{
    /// <summary>
    /// A screen that conducts child items. The application uses it only as a base class and
    /// through the nested collection conductors.
    /// </summary>
    public class Conductor<T> : Screen where T : class
    {
        /// <summary>
        /// Conductors that keep their children in Items.
        /// </summary>
        public static class Collection
        {
            /// <summary>
            /// Every item in Items is active while the conductor is active. Views reach the
            /// children by position, e.g. {Binding Items[0]}.
            /// </summary>
            public class AllActive : Screen
            {
                private readonly BindableCollection<T> items = new BindableCollection<T>();

                public BindableCollection<T> Items
                {
                    get { return items; }
                }

                /// <summary>
                /// Adds the item to Items (once), makes this conductor its parent and activates it
                /// when this conductor is active.
                /// </summary>
                public void ActivateItem(T item)
                {
                    if (item == null)
                    {
                        return;
                    }
                    if (!items.Contains(item))
                    {
                        items.Add(item);
                    }
                    Screen screen = item as Screen;
                    if (screen != null)
                    {
                        screen.Parent = this;
                        if (IsActive)
                        {
                            screen.Activate();
                        }
                    }
                }

                internal override void ActivateChildren()
                {
                    foreach (T item in items)
                    {
                        Screen screen = item as Screen;
                        if (screen != null)
                        {
                            screen.Activate();
                        }
                    }
                }

                internal override void DeactivateChildren(bool close)
                {
                    foreach (T item in items)
                    {
                        Screen screen = item as Screen;
                        if (screen != null)
                        {
                            screen.Deactivate(close);
                        }
                    }
                }
            }

            /// <summary>
            /// Only ActiveItem is active; activating another item deactivates the previous one.
            /// Views show it through {Binding ActiveItem} (or a ContentControl x:Name="ActiveItem").
            /// </summary>
            public class OneActive : Screen
            {
                private T activeItem;

                public T ActiveItem
                {
                    get { return activeItem; }
                }

                public void ActivateItem(T item)
                {
                    if (item == null || ReferenceEquals(item, activeItem))
                    {
                        return;
                    }
                    Screen previous = activeItem as Screen;
                    if (previous != null)
                    {
                        previous.Deactivate(false);
                    }
                    activeItem = item;
                    Screen screen = item as Screen;
                    if (screen != null)
                    {
                        screen.Parent = this;
                        if (IsActive)
                        {
                            screen.Activate();
                        }
                    }
                    NotifyOfPropertyChange(() => ActiveItem);
                }

                internal override void ActivateChildren()
                {
                    Screen screen = activeItem as Screen;
                    if (screen != null)
                    {
                        screen.Activate();
                    }
                }

                internal override void DeactivateChildren(bool close)
                {
                    Screen screen = activeItem as Screen;
                    if (screen != null)
                    {
                        screen.Deactivate(close);
                    }
                }
            }
        }
    }
}
