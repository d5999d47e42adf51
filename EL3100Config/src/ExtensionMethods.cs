/*
 * Refresh blocks while the element's dispatcher runs an empty delegate at Render priority, letting
 * queued render-or-higher work finish first.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace EL3100Config
{
    public static class ExtensionMethods
    { 
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        private static Action EmptyDelegate = delegate () { };
    }
}
