/*
 * Markup-only dialog; the code-behind just initializes its components.
 */
using MahApps.Metro.Controls.Dialogs;

namespace EL3100Config
{
    public partial class SMSGenForm : CustomDialog
    {
        public SMSGenForm()
        {
            InitializeComponent();
        }
    }
}
