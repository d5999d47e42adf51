/*
 * A dialog in which the AlwaysConnected toggle controls the Scheduler control: checking it
 * disables the scheduler, and unchecking enables it again.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows;

namespace EL3100Config
{
    public partial class SchedulerForm : CustomDialog
    {
        public SchedulerForm()
        {
            InitializeComponent();
        }

        private void AlwaysConnected_Checked(object sender, RoutedEventArgs e)
        {
            // While the device is always connected, schedule settings cannot be edited.
            Scheduler.IsEnabled = false;
        }

        private void AlwaysConnected_Unchecked(object sender, RoutedEventArgs e)
        {
            Scheduler.IsEnabled = true;
        }
    }
}
