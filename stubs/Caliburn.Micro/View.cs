// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): the attached property View.Model, which hosts
// the view of a child view model, e.g. <ContentControl cal:View.Model="{Binding Items[0]}"/>.
// Written from the application's views.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    public static class View
    {
        /// <summary>
        /// Set on a ContentControl or ContentPresenter: its content becomes a new view of the
        /// model (FooViewModel -> FooView), bound to it; null empties it.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement view = null;
            if (e.NewValue != null)
            {
                view = ViewLocator.LocateForModel(e.NewValue);
                ViewModelBinder.Bind(e.NewValue, view);
            }
            ContentControl contentControl = d as ContentControl;
            if (contentControl != null)
            {
                contentControl.Content = view;
                return;
            }
            ContentPresenter presenter = d as ContentPresenter;
            if (presenter != null)
            {
                presenter.Content = view;
                return;
            }
            throw new InvalidOperationException("View.Model can only be set on a ContentControl or a ContentPresenter.");
        }
    }
}
