// Stand-in for MahApps.Metro, which NuGet does not serve here: our own small replacement with only
// the members EL3100Config calls. Dialogs are shown in a layer over the window's own content.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using MahApps.Metro.Controls;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        /// <summary>
        /// Holds the window's own content and, above it, one layer for each dialog shown.
        /// </summary>
        internal Grid DialogHost;
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public class CustomDialog : ContentControl
    {
        public string Title { get; set; }

        internal FrameworkElement Layer;
    }

    public static class DialogManager
    {
        /// <summary>
        /// Shows the dialog over the window and keeps the window's own controls from input until
        /// the dialog is hidden. Completes once the dialog has been laid out and drawn.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            if (window.DialogHost == null)
            {
                var content = (UIElement)window.Content;
                window.Content = null;
                window.DialogHost = new Grid();
                window.DialogHost.Children.Add(content);
                window.Content = window.DialogHost;
            }
            if (dialog.Layer == null)
            {
                var panel = new StackPanel { Background = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
                panel.Children.Add(new TextBlock { Text = dialog.Title, FontSize = 20, Margin = new Thickness(20, 10, 20, 0) });
                panel.Children.Add(new Border { Child = dialog, Margin = new Thickness(20, 10, 20, 20) });
                dialog.Layer = new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Child = panel };
            }
            if (!window.DialogHost.Children.Contains(dialog.Layer)) window.DialogHost.Children.Add(dialog.Layer);
            window.DialogHost.Children[0].IsEnabled = false;
            return window.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Loaded).Task;
        }

        /// <summary>
        /// Hides the dialog; the window's own controls take input again once no dialog is left.
        /// </summary>
        public static Task HideMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            if (window.DialogHost != null && dialog.Layer != null)
            {
                window.DialogHost.Children.Remove(dialog.Layer);
                window.DialogHost.Children[0].IsEnabled = window.DialogHost.Children.Count == 1;
            }
            return Task.CompletedTask;
        }
    }
}
