/*
 * A dialog whose content is defined entirely by its XAML markup; the code-behind has no logic.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace EL3100Config
{
    public partial class PleaseWait : CustomDialog
    {
        public PleaseWait()
        {
            InitializeComponent();
        }
    }
}
