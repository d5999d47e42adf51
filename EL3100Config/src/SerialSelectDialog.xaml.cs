/*
 * A dialog for choosing a connection: it lists the serial ports found plus a "No device mode"
 * entry, and shows either the port or the network address inputs depending on the selected mode.
 * The dialog is its own DataContext, so markup can bind to ConnectionResult, which raises
 * PropertyChanged each time it is set.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace EL3100Config
{
    public partial class SerialSelectDialog : CustomDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds -1 until a result is assigned.
        /// </summary>
        private int _connectionResult = -1;

        public SerialSelectDialog()
        {
            InitializeComponent();
            this.DataContext = this;
            // The extra entry lets a session go ahead with no serial hardware present.
            SerialPortName.ItemsSource = SerialPort.GetPortNames().Concat(new string[] { "No device mode" });
            if (SerialPortName.Items.Count > 0) SerialPortName.SelectedIndex = 0;
        }

        public int ConnectionResult
        {
            get
            {
                return _connectionResult;
            }

            set
            {
                // Every assigned value is written to the console.
                Console.WriteLine("Set: {0}", value);
                _connectionResult = value;
                // The change is announced even when the new value equals the old one.
                SetField("ConnectionResult");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Only raises PropertyChanged and always returns true; the caller must store the value
        /// itself.
        /// </summary>
        protected bool SetField(string propertyName)
        {
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Mode index 0 shows the serial-port controls, and any other index shows the
        /// network-address controls. The null checks matter because this handler can run while the
        /// XAML is still loading, before every named control has been assigned.
        /// </summary>
        private void ModeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(ConnectionMode.SelectedIndex == 0)
            {
                if (SpLabel != null) SpLabel.Visibility = Visibility.Visible;
                if (SerialPortName != null) SerialPortName.Visibility = Visibility.Visible;
                if (AddressLabel != null) AddressLabel.Visibility = Visibility.Collapsed;
                if (NetworkAddress != null) NetworkAddress.Visibility = Visibility.Collapsed;
            }
            else
            {
                if(SpLabel != null) SpLabel.Visibility = Visibility.Collapsed;
                if (SerialPortName != null) SerialPortName.Visibility = Visibility.Collapsed;
                if (AddressLabel != null) AddressLabel.Visibility = Visibility.Visible;
                if (NetworkAddress != null) NetworkAddress.Visibility = Visibility.Visible;
            }
        }
    }
}
