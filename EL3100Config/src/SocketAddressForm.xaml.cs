/*
 * A dialog defined by its XAML markup, with code-behind that initializes the generated components
 * and declares a Save button click handler.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows;

namespace EL3100Config
{
    public partial class SocketAddressForm : CustomDialog
    {
        public SocketAddressForm()
        {
            InitializeComponent();
        }

        #region Methods
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            
        }
        #endregion
    }
}
