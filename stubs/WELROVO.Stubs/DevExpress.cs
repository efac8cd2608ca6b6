// Stand-in for the DevExpress WPF controls that WELROVO uses (DevExpress is not available here):
// plain WPF classes under the DevExpress names and XAML schemas.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    /// <summary>
    /// Hands on to WPF's MessageBox, owned by the window of the given element.
    /// </summary>
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(text, caption, button, icon);
        }

        public static MessageBoxResult Show(FrameworkElement owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var window = Window.GetWindow(owner);
            return window == null ? MessageBox.Show(text, caption, button, icon) : MessageBox.Show(window, text, caption, button, icon);
        }
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A combo box whose DisplayMember and IsTextEditable are WPF's DisplayMemberPath and
    /// IsEditable, and which raises SelectedIndexChanged when the selection changes.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        public event RoutedEventHandler SelectedIndexChanged;

        public string DisplayMember
        {
            get => DisplayMemberPath;
            set => DisplayMemberPath = value;
        }

        public bool IsTextEditable
        {
            get => IsEditable;
            set => IsEditable = value;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedIndexChanged?.Invoke(this, e);
        }
    }
}

namespace DevExpress.Xpf.Charts
{
    public class XYDiagram2D : FrameworkElement
    {
    }

    /// <summary>
    /// A chart that shows its diagram.
    /// </summary>
    public class ChartControl : ContentControl
    {
        public XYDiagram2D Diagram
        {
            get => Content as XYDiagram2D;
            set => Content = value;
        }
    }
}
