/*
 * Adds a Button extension that simulates a click by raising the button's Click routed event.
 */
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public static class MyExt
    {
        public static void PerformClick(this Button btn)
        {
            btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }
}
