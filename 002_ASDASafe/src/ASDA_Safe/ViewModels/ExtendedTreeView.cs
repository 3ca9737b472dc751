#region

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// This class inherit TreeView to bind selectd item.
    /// </summary>
    public class ExtendedTreeView : TreeView
    {
        #region Properties

        /// <summary>
        /// Gets or sets selected Item
        /// </summary>
        public object SelectedItem_
        {
            get
            {
                return this.GetValue(SelectedItem_Property);
            }
            set
            {
                // Setting this value does not change which node the tree shows as selected. Data
                // only flows from the tree to this property.
                this.SetValue(SelectedItem_Property, value);
            }
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Define SelectedItem_Property
        /// </summary>
        public static readonly DependencyProperty SelectedItem_Property = DependencyProperty.Register("SelectedItem_", typeof(object), typeof(ExtendedTreeView), new UIPropertyMetadata(null));
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedTreeView"/> class. 
        /// </summary>
        public ExtendedTreeView()
            : 
            base()
        {
            // TreeView.SelectedItem is read-only and cannot be bound. This handler copies it into
            // SelectedItem_ so a binding can follow the selection.
            this.SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(OnSelectedItemChanged);
        }
        #endregion

        #region Events

        /// <summary>
        /// Handle selected item changed event.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event argument</param>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // When the selection is cleared, SelectedItem is null and SelectedItem_ keeps the last
            // selected item.
            if (this.SelectedItem != null)
            {
                this.SetValue(SelectedItem_Property, this.SelectedItem);
            }
        } 
        #endregion
    }
}
