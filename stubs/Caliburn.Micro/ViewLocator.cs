// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): view location and view binding, i.e. finding
// FooView for FooViewModel, and the x:Name conventions the application's views rely on. Written from
// the application's views and view models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// X.ViewModels.FooViewModel is shown by X.ViewModels.FooView beside it, looked up in the view
    /// model's assembly and created with its default constructor.
    /// </summary>
    internal static class ViewLocator
    {
        public static UIElement LocateForModel(object model)
        {
            Type modelType = model.GetType();
            Type viewType = FindViewType(modelType);
            if (viewType == null)
            {
                return new TextBlock { Text = "Cannot find view for " + modelType.FullName + "." };
            }
            return (UIElement)Activator.CreateInstance(viewType);
        }

        private static Type FindViewType(Type modelType)
        {
            const string suffix = "ViewModel";
            if (!modelType.Name.EndsWith(suffix, StringComparison.Ordinal))
            {
                return null;
            }
            string viewName = modelType.Name.Substring(0, modelType.Name.Length - "Model".Length);
            Type type = modelType.Assembly.GetType(modelType.Namespace + "." + viewName);
            return type != null && typeof(UIElement).IsAssignableFrom(type) ? type : null;
        }
    }

    /// <summary>
    /// Binds a view to its model: DataContext = model, after the x:Name conventions have been
    /// applied to the view's named elements (child views and nested UserControls keep theirs):
    /// - Button or MenuItem named like a parameterless method: Click calls it. (Methods with
    ///   parameters need Message.Attach.)
    /// - named like a property: TextBox -> Text (two-way, updated while typing), TextBlock -> Text,
    ///   CheckBox/RadioButton -> IsChecked, ComboBox/ListBox/DataGrid/TabControl/ItemsControl ->
    ///   ItemsSource (a plain ItemsControl without item template shows each item with its own
    ///   view), a plain ContentControl -> the child view of the property's view model.
    /// A property that the view already sets or binds is left alone.
    /// </summary>
    internal static class ViewModelBinder
    {
        private static DataTemplate defaultItemTemplate;

        public static void Bind(object model, UIElement view)
        {
            FrameworkElement root = view as FrameworkElement;
            if (root == null)
            {
                return;
            }
            List<FrameworkElement> named = new List<FrameworkElement>();
            CollectNamed(root, true, named);
            Type modelType = model.GetType();
            foreach (FrameworkElement element in named)
            {
                ApplyConvention(modelType, element);
            }
            root.DataContext = model;
        }

        private static void CollectNamed(DependencyObject node, bool isRoot, List<FrameworkElement> named)
        {
            if (!isRoot && (node is UserControl || node is Window || node.ReadLocalValue(View.ModelProperty) != DependencyProperty.UnsetValue))
            {
                return;
            }
            FrameworkElement element = node as FrameworkElement;
            if (element != null && !string.IsNullOrEmpty(element.Name))
            {
                named.Add(element);
            }
            foreach (object child in LogicalTreeHelper.GetChildren(node))
            {
                DependencyObject childObject = child as DependencyObject;
                if (childObject != null)
                {
                    CollectNamed(childObject, false, named);
                }
            }
        }

        private static void ApplyConvention(Type modelType, FrameworkElement element)
        {
            string name = element.Name;
            PropertyInfo property = Members.FindProperty(modelType, name);
            if (property == null)
            {
                if ((element is ButtonBase || element is MenuItem) && Message.GetAttach(element) == null
                    && Members.FindMethod(modelType, name, 0) != null)
                {
                    MessageHandler.Hook(element, "Click", name, new string[0]);
                }
                return;
            }
            BindingMode mode = property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay;
            if (element is TextBox)
            {
                SetBinding(element, TextBox.TextProperty, property, mode);
            }
            else if (element is TextBlock)
            {
                SetBinding(element, TextBlock.TextProperty, property, BindingMode.OneWay);
            }
            else if (element is ToggleButton)
            {
                SetBinding(element, ToggleButton.IsCheckedProperty, property, mode);
            }
            else if (element is ItemsControl)
            {
                ItemsControl itemsControl = (ItemsControl)element;
                SetBinding(element, ItemsControl.ItemsSourceProperty, property, BindingMode.OneWay);
                if (element.GetType() == typeof(ItemsControl) && itemsControl.ItemTemplate == null
                    && itemsControl.ItemTemplateSelector == null && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
                {
                    itemsControl.ItemTemplate = DefaultItemTemplate;
                }
            }
            else if (element.GetType() == typeof(ContentControl))
            {
                SetBinding(element, View.ModelProperty, property, BindingMode.OneWay);
            }
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty target, PropertyInfo source, BindingMode mode)
        {
            if (element.ReadLocalValue(target) != DependencyProperty.UnsetValue)
            {
                return;
            }
            Binding binding = new Binding(source.Name) { Mode = mode };
            if (mode == BindingMode.TwoWay && target == TextBox.TextProperty)
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            BindingOperations.SetBinding(element, target, binding);
        }

        /// <summary>
        /// &lt;ContentControl cal:View.Model="{Binding}"/&gt;: each item shown by its own view.
        /// </summary>
        private static DataTemplate DefaultItemTemplate
        {
            get
            {
                if (defaultItemTemplate == null)
                {
                    FrameworkElementFactory host = new FrameworkElementFactory(typeof(ContentControl));
                    host.SetBinding(View.ModelProperty, new Binding());
                    host.SetValue(Control.IsTabStopProperty, false);
                    defaultItemTemplate = new DataTemplate { VisualTree = host };
                    defaultItemTemplate.Seal();
                }
                return defaultItemTemplate;
            }
        }
    }

    /// <summary>
    /// Public instance members looked up from the most derived type down, so that a member hidden
    /// with "new" is found once.
    /// </summary>
    internal static class Members
    {
        private const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperties(Flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }

        public static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethods(Flags).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }
    }
}
