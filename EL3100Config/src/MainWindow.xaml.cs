/*
 * Hosts the main window of a WPF tool that configures a device through one DeviceClass instance,
 * reached over a serial port at 115200 baud, over a network address, or not at all in demo mode.
 * On load a connection dialog opens. Once it connects, ReadParameters(ReadAll) fills devClass,
 * which is the window's DataContext, firmware and LockCode values decide which tabs show, and a
 * background loop polls the signal level. Per-section handlers read or write one ReadLevel group,
 * edit server address lists and scheduler masks through dialogs, and build lists of SMS command
 * strings. Others browse, upload, download and delete files on the device, including the app list
 * kept in ZenApps\ZenFL.txt. Handlers share devClass, demoMode, CurrentPath and updateBlocked,
 * which most device handlers set around their work to pause the signal poll.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using PeltaDor;

namespace EL3100Config
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Device model shared by every handler. It is created in MetroWindow_Loaded and set as the
        /// window's DataContext there, so handlers must not run against it before that point.
        /// </summary>
        DeviceClass devClass;

        /// <summary>
        /// Pairs of SMS command text and description shown in the SMSCommands list. It is filled
        /// once in the constructor, in the order added.
        /// </summary>
        List<KeyValuePair<string, string>> infosms = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Set only when the connection dialog picks the no-device entry. Device handlers return at
        /// once while it is set, but the dialog and SMS-building handlers still work.
        /// </summary>
        bool demoMode = false;

        /// <summary>
        /// Gate for the signal poll: while true, CyclicSignalLevelUpdate only sleeps. It starts
        /// true so no poll runs before a connection succeeds, and handlers set it before a device
        /// call and clear it afterwards.
        /// </summary>
        bool updateBlocked = true;

        public MainWindow()
        {
            InitializeComponent();
            // Each key is a literal command string used as is, unlike the SMS lists the generate
            // handlers build from control values.
            infosms.Add(new KeyValuePair<string, string>(">I!","Get IMEI, ICCID, signal strength, GPRS status, connection status"));
            infosms.Add(new KeyValuePair<string, string>(">R!", "Reboot device"));
            infosms.Add(new KeyValuePair<string, string>(">G20!", "Get firmware version"));
            infosms.Add(new KeyValuePair<string, string>(">G<0!", "Get signal strength"));
            infosms.Add(new KeyValuePair<string, string>(">G401!", "Get server 1 address 1"));
            infosms.Add(new KeyValuePair<string, string>(">G402!", "Get server 1 address 2"));
            infosms.Add(new KeyValuePair<string, string>(">G403!", "Get server 1 address 3"));
            infosms.Add(new KeyValuePair<string, string>(">G411!", "Get server 2 address 1"));
            infosms.Add(new KeyValuePair<string, string>(">G412!", "Get server 2 address 2"));
            infosms.Add(new KeyValuePair<string, string>(">G413!", "Get server 2 address 3"));
            infosms.Add(new KeyValuePair<string, string>(">G421!", "Get server 3 address 1"));
            infosms.Add(new KeyValuePair<string, string>(">G422!", "Get server 3 address 2"));
            infosms.Add(new KeyValuePair<string, string>(">G423!", "Get server 3 address 3"));
            infosms.Add(new KeyValuePair<string, string>(">G431!", "Get server mode 1 binding"));
            infosms.Add(new KeyValuePair<string, string>(">G441!", "Get server mode 2 binding"));
            infosms.Add(new KeyValuePair<string, string>(">G60!", "Get GPRS settings"));
            infosms.Add(new KeyValuePair<string, string>(">G90!", "Get server 1 scheduler mask"));
            infosms.Add(new KeyValuePair<string, string>(">G91!", "Get server 2 scheduler mask"));
            infosms.Add(new KeyValuePair<string, string>(">G92!", "Get server 3 scheduler mask"));
            infosms.Add(new KeyValuePair<string, string>(">G30!", "Get server 1 protocol"));
            infosms.Add(new KeyValuePair<string, string>(">G31!", "Get server 2 protocol"));
            infosms.Add(new KeyValuePair<string, string>(">G32!", "Get server 3 protocol"));
            infosms.Add(new KeyValuePair<string, string>(">GA0!", "Get IMEI"));
            infosms.Add(new KeyValuePair<string, string>(">GI0!", "Get connection status"));
            infosms.Add(new KeyValuePair<string, string>(">GC0!", "Get ICCID"));
            infosms.Add(new KeyValuePair<string, string>(">GO!", "Get SMS center number"));
            // The list is fully built before it becomes ItemsSource, so the plain List needs no
            // change notification.
            SMSCommands.ItemsSource = infosms;



        }

        /// <summary>
        /// Runs forever on a thread-pool task started from MetroWindow_Loaded. With polling
        /// allowed, a successful UpdateSignalLevel waits 3 s before the next call and a failed one
        /// waits 5 s. While updateBlocked is set, the loop rechecks every 1 s, so a block takes
        /// effect within that time. A poll already under way is not interrupted by setting the
        /// flag.
        /// </summary>
        private void CyclicSignalLevelUpdate()
        {
           while (true)
            {
                if (updateBlocked)
                {
                    Thread.Sleep(1000);
                } else
                {                    
                if (devClass.UpdateSignalLevel()) {
                        Thread.Sleep(3000);
                    }
                    else{
                        Thread.Sleep(5000);
                    }
                }
            }
        }

       

        private void Socket2_SchedulerSelectClick(object sender, RoutedEventArgs e)
        {

        }

        private async void Socket3_ServerSelectClick(object sender, RoutedEventArgs e)
        {
            var saf = new SocketAddressForm();
            var addresses = Socket3Servers.Text.Split(new char[] { '\t',' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Extend windows with server address additional blocks for new fw

            if (devClass.fwVerIntRepr < 0x1001C) {
                // Boxes four to eight and their labels are collapsed, so only three address rows
                // take space in the dialog.
                saf.Address4.Visibility = Visibility.Collapsed;
                saf.Address5.Visibility = Visibility.Collapsed;
                saf.Address6.Visibility = Visibility.Collapsed;
                saf.Address7.Visibility = Visibility.Collapsed;
                saf.Address8.Visibility = Visibility.Collapsed;
                saf.Address4Label.Visibility = Visibility.Collapsed;
                saf.Address5Label.Visibility = Visibility.Collapsed;
                saf.Address6Label.Visibility = Visibility.Collapsed;
                saf.Address7Label.Visibility = Visibility.Collapsed;
                saf.Address8Label.Visibility = Visibility.Collapsed;
                // Entries past the third are not shown. Text with eight entries opens as three
                // boxes, and a Save then writes back only those three.
                if (addresses.Length >= 3) {
                   
                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                } else {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                }
            } else {
                saf.Address4.Visibility = Visibility.Visible;
                saf.Address5.Visibility = Visibility.Visible;
                saf.Address6.Visibility = Visibility.Visible;
                saf.Address7.Visibility = Visibility.Visible;
                saf.Address8.Visibility = Visibility.Visible;
                saf.Address4Label.Visibility = Visibility.Visible;
                saf.Address5Label.Visibility = Visibility.Visible;
                saf.Address6Label.Visibility = Visibility.Visible;
                saf.Address7Label.Visibility = Visibility.Visible;
                saf.Address8Label.Visibility = Visibility.Visible;
                if (addresses.Length >= 8) {

                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                    saf.Address4.Text = addresses[3];
                    saf.Address5.Text = addresses[4];
                    saf.Address6.Text = addresses[5];
                    saf.Address7.Text = addresses[6];
                    saf.Address8.Text = addresses[7];
                } else {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                    saf.Address4.Text = "0.0.0.0:0";
                    saf.Address5.Text = "0.0.0.0:0";
                    saf.Address6.Text = "0.0.0.0:0";
                    saf.Address7.Text = "0.0.0.0:0";
                    saf.Address8.Text = "0.0.0.0:0";
                }
            }

            // Cancel only hides the dialog and leaves Socket3Servers unchanged.
            saf.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, saf));
            // Save rebuilds the text from the boxes joined with tabs, which the Split above
            // accepts on the next open. The firmware check chooses three or eight boxes again, and
            // box text is copied as typed, with no format check here.
            saf.Save.Click += new RoutedEventHandler((o, ex) => {
                if (devClass.fwVerIntRepr < 0x1001C) {
                    Socket3Servers.Text = saf.Address1.Text;
                    Socket3Servers.Text += "\t" + saf.Address2.Text;
                    Socket3Servers.Text += "\t" + saf.Address3.Text;
                } else {
                    Socket3Servers.Text = saf.Address1.Text;
                    Socket3Servers.Text += "\t" + saf.Address2.Text;
                    Socket3Servers.Text += "\t" + saf.Address3.Text;
                    Socket3Servers.Text += "\t" + saf.Address4.Text;
                    Socket3Servers.Text += "\t" + saf.Address5.Text;
                    Socket3Servers.Text += "\t" + saf.Address6.Text;
                    Socket3Servers.Text += "\t" + saf.Address7.Text;
                    Socket3Servers.Text += "\t" + saf.Address8.Text;
                }
                DialogManager.HideMetroDialogAsync(this, saf);
            });
            await DialogManager.ShowMetroDialogAsync(this, saf);
        }

        /// <summary>
        /// Same flow as the server 3 address handler, reading and writing Socket2Servers.
        /// </summary>
        private async void Socket2_ServerSelectClick(object sender, RoutedEventArgs e)
        {
            var saf = new SocketAddressForm();
            var addresses = Socket2Servers.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Extend windows with server address additional blocks for new fw

            if (devClass.fwVerIntRepr < 0x1001C) {
                saf.Address4.Visibility = Visibility.Collapsed;
                saf.Address5.Visibility = Visibility.Collapsed;
                saf.Address6.Visibility = Visibility.Collapsed;
                saf.Address7.Visibility = Visibility.Collapsed;
                saf.Address8.Visibility = Visibility.Collapsed;
                saf.Address4Label.Visibility = Visibility.Collapsed;
                saf.Address5Label.Visibility = Visibility.Collapsed;
                saf.Address6Label.Visibility = Visibility.Collapsed;
                saf.Address7Label.Visibility = Visibility.Collapsed;
                saf.Address8Label.Visibility = Visibility.Collapsed;
                if (addresses.Length >= 3) {

                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                } else {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                }
            } else {
                saf.Address4.Visibility = Visibility.Visible;
                saf.Address5.Visibility = Visibility.Visible;
                saf.Address6.Visibility = Visibility.Visible;
                saf.Address7.Visibility = Visibility.Visible;
                saf.Address8.Visibility = Visibility.Visible;
                saf.Address4Label.Visibility = Visibility.Visible;
                saf.Address5Label.Visibility = Visibility.Visible;
                saf.Address6Label.Visibility = Visibility.Visible;
                saf.Address7Label.Visibility = Visibility.Visible;
                saf.Address8Label.Visibility = Visibility.Visible;
                if (addresses.Length >= 8) {

                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                    saf.Address4.Text = addresses[3];
                    saf.Address5.Text = addresses[4];
                    saf.Address6.Text = addresses[5];
                    saf.Address7.Text = addresses[6];
                    saf.Address8.Text = addresses[7];
                } else {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                    saf.Address4.Text = "0.0.0.0:0";
                    saf.Address5.Text = "0.0.0.0:0";
                    saf.Address6.Text = "0.0.0.0:0";
                    saf.Address7.Text = "0.0.0.0:0";
                    saf.Address8.Text = "0.0.0.0:0";
                }
            }

            saf.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, saf));
            // The tab-joined result is what WriteSocket2Settings_Click later passes to
            // WriteParameters as the address text.
            saf.Save.Click += new RoutedEventHandler((o, ex) => {
                if (devClass.fwVerIntRepr < 0x1001C) {
                    Socket2Servers.Text = saf.Address1.Text;
                    Socket2Servers.Text += "\t" + saf.Address2.Text;
                    Socket2Servers.Text += "\t" + saf.Address3.Text;
                } else {
                    Socket2Servers.Text = saf.Address1.Text;
                    Socket2Servers.Text += "\t" + saf.Address2.Text;
                    Socket2Servers.Text += "\t" + saf.Address3.Text;
                    Socket2Servers.Text += "\t" + saf.Address4.Text;
                    Socket2Servers.Text += "\t" + saf.Address5.Text;
                    Socket2Servers.Text += "\t" + saf.Address6.Text;
                    Socket2Servers.Text += "\t" + saf.Address7.Text;
                    Socket2Servers.Text += "\t" + saf.Address8.Text;
                }
                DialogManager.HideMetroDialogAsync(this, saf);
            });
            await DialogManager.ShowMetroDialogAsync(this, saf);
        }
        

        /// <summary>
        /// Same flow as the server 3 address handler, reading and writing Socket1Servers.
        /// </summary>
        private async void Socket1_ServerSelectClick(object sender, RoutedEventArgs e)
        {
            var saf = new SocketAddressForm();
            var addresses = Socket1Servers.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Extend windows with server address additional blocks for new fw

            if (devClass.fwVerIntRepr < 0x1001C) {
                saf.Address4.Visibility = Visibility.Collapsed;
                saf.Address5.Visibility = Visibility.Collapsed;
                saf.Address6.Visibility = Visibility.Collapsed;
                saf.Address7.Visibility = Visibility.Collapsed;
                saf.Address8.Visibility = Visibility.Collapsed;
                saf.Address4Label.Visibility = Visibility.Collapsed;
                saf.Address5Label.Visibility = Visibility.Collapsed;
                saf.Address6Label.Visibility = Visibility.Collapsed;
                saf.Address7Label.Visibility = Visibility.Collapsed;
                saf.Address8Label.Visibility = Visibility.Collapsed;
                if (addresses.Length >=3) {

                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                } else {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                }
            } else  {
                saf.Address4.Visibility = Visibility.Visible;
                saf.Address5.Visibility = Visibility.Visible;
                saf.Address6.Visibility = Visibility.Visible;
                saf.Address7.Visibility = Visibility.Visible;
                saf.Address8.Visibility = Visibility.Visible;
                saf.Address4Label.Visibility = Visibility.Visible;
                saf.Address5Label.Visibility = Visibility.Visible;
                saf.Address6Label.Visibility = Visibility.Visible;
                saf.Address7Label.Visibility = Visibility.Visible;
                saf.Address8Label.Visibility = Visibility.Visible;
                if (addresses.Length >= 8) {

                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                    saf.Address4.Text = addresses[3];
                    saf.Address5.Text = addresses[4];
                    saf.Address6.Text = addresses[5];
                    saf.Address7.Text = addresses[6];
                    saf.Address8.Text = addresses[7];
                } else {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                    saf.Address4.Text = "0.0.0.0:0";
                    saf.Address5.Text = "0.0.0.0:0";
                    saf.Address6.Text = "0.0.0.0:0";
                    saf.Address7.Text = "0.0.0.0:0";
                    saf.Address8.Text = "0.0.0.0:0";
                }
            }

            saf.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, saf));
            saf.Save.Click += new RoutedEventHandler((o, ex) => {
                if (devClass.fwVerIntRepr < 0x1001C) {
                    Socket1Servers.Text = saf.Address1.Text;
                    Socket1Servers.Text += "\t" + saf.Address2.Text;
                    Socket1Servers.Text += "\t" + saf.Address3.Text;
                } else {
                    Socket1Servers.Text = saf.Address1.Text;
                    Socket1Servers.Text += "\t" + saf.Address2.Text;
                    Socket1Servers.Text += "\t" + saf.Address3.Text;
                    Socket1Servers.Text += "\t" + saf.Address4.Text;
                    Socket1Servers.Text += "\t" + saf.Address5.Text;
                    Socket1Servers.Text += "\t" + saf.Address6.Text;
                    Socket1Servers.Text += "\t" + saf.Address7.Text;
                    Socket1Servers.Text += "\t" + saf.Address8.Text;
                }
                DialogManager.HideMetroDialogAsync(this, saf);
            });
            await DialogManager.ShowMetroDialogAsync(this, saf);
        }

        /// <summary>
        /// Opens the scheduler dialog for server 1 using only the text in Socket1Scheduler. The
        /// tick box starts checked when that text contains 'Always online', and
        /// devClass.Socket1SchedulerMask is not read, so the dialog opens from what the box shows.
        /// </summary>
        private async void Socket1_SetScheduler(object sender, RoutedEventArgs e)
        {
            var sef = new SchedulerForm();
            if (Socket1Scheduler.Text.Contains("Always online")) sef.AlwaysConnected.IsChecked = true;
            sef.Scheduler.MaskDescription = Socket1Scheduler.Text;
            sef.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sef));
            // On Save with the box ticked, the dialog mask is stored with bit 31 set, so
            // 0x00000003 becomes 0x80000003 and the box shows 'Always online'. Otherwise the mask
            // is stored unchanged and the box shows the dialog's description. GetValueOrDefault
            // treats an indeterminate tick box as unticked.
            sef.Save.Click += new RoutedEventHandler((o, ex) => {
                if (sef.AlwaysConnected.IsChecked.GetValueOrDefault()) {
                    Socket1Scheduler.Text = "Always online";
                    devClass.Socket1SchedulerMask = sef.Scheduler.Mask | 0x80000000;
                } else {
                    Socket1Scheduler.Text = sef.Scheduler.MaskDescription;
                    devClass.Socket1SchedulerMask = sef.Scheduler.Mask;
                }
                DialogManager.HideMetroDialogAsync(this, sef);
            });
            await DialogManager.ShowMetroDialogAsync(this, sef);
        }

        /// <summary>
        /// Same as the server 1 scheduler handler, for Socket2Scheduler and Socket2SchedulerMask.
        /// </summary>
        private async void Socket2_SetScheduler(object sender, RoutedEventArgs e)
        {
            var sef = new SchedulerForm();
            if (Socket2Scheduler.Text.Contains("Always online")) sef.AlwaysConnected.IsChecked = true;
            sef.Scheduler.MaskDescription = Socket2Scheduler.Text;
            sef.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sef));
            sef.Save.Click += new RoutedEventHandler((o, ex) => {
                if (sef.AlwaysConnected.IsChecked.GetValueOrDefault()) {
                    Socket2Scheduler.Text = "Always online";
                    devClass.Socket2SchedulerMask = sef.Scheduler.Mask | 0x80000000;
                } else {
                    Socket2Scheduler.Text = sef.Scheduler.MaskDescription;
                    devClass.Socket2SchedulerMask = sef.Scheduler.Mask;
                }
                DialogManager.HideMetroDialogAsync(this, sef);
            });
            await DialogManager.ShowMetroDialogAsync(this, sef);
        }

        /// <summary>
        /// Same as the server 1 scheduler handler, for Socket3Scheduler and Socket3SchedulerMask.
        /// </summary>
        private async void Socket3_SetScheduler(object sender, RoutedEventArgs e)
        {
            var sef = new SchedulerForm();
            if (Socket3Scheduler.Text.Contains("Always online")) sef.AlwaysConnected.IsChecked = true;
            sef.Scheduler.MaskDescription = Socket3Scheduler.Text;
            sef.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sef));
            sef.Save.Click += new RoutedEventHandler((o, ex) => {
                if (sef.AlwaysConnected.IsChecked.GetValueOrDefault()) {
                    Socket3Scheduler.Text = "Always online";
                    devClass.Socket3SchedulerMask = sef.Scheduler.Mask | 0x80000000;
                } else {
                    Socket3Scheduler.Text = sef.Scheduler.MaskDescription;
                    devClass.Socket3SchedulerMask = sef.Scheduler.Mask;
                }
                DialogManager.HideMetroDialogAsync(this, sef);
            });
            await DialogManager.ShowMetroDialogAsync(this, sef);

        }

        /// <summary>
        /// Creates devClass, shows the connection dialog and, right after it appears, sets
        /// DataContext and starts the signal loop. ShowMetroDialogAsync completes once the dialog
        /// is shown, not when it closes. All connection work therefore happens in the OK handler
        /// while the loop waits on updateBlocked.
        /// </summary>
        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            devClass = new DeviceClass();

            var dialog = new SerialSelectDialog();
            string selectedPortName = "";

            // Cancel ends the whole process with exit code 1 rather than only closing the dialog.
            dialog.Cancel.Click += new RoutedEventHandler((o, ex) => {
                DialogManager.HideMetroDialogAsync(this, dialog);
                Environment.Exit(1);
            });

            // Each failure path sets ConnectionResult, leaves the click unhandled and returns
            // before the hide call at the end, so the dialog stays open for another attempt.
            dialog.OK.Click += new RoutedEventHandler(async (o, ex) => {
                // "No device mode" opens no port. It only sets demoMode, here and in devClass, and
                // every device-touching handler returns early when demoMode is set.
                if (dialog.ConnectionMode.SelectedIndex == 0 && dialog.SerialPortName.Text == "No device mode")
                {
                    demoMode = true;
                    devClass.DemoMode = true;
                    // Only the two server-mode tabs are switched on here. The event server and SMS
                    // tab visibilities are not set on this path.
                    ServerModeTab1.Visibility = Visibility.Visible;
                    ServerModeTab2.Visibility = Visibility.Visible;

                } else
                {
                    // ConnectionResult is reset to 0 on each attempt. It is set to 1 whenever the
                    // port cannot be opened, the address does not connect or the first full read
                    // fails.
                    dialog.ConnectionResult = 0;
                    System.IO.Ports.SerialPort sp = null;
                    // Index 1 selects network mode; any other index opens the serial port named in
                    // the dialog.
                    if (dialog.ConnectionMode.SelectedIndex == 1)
                    {
                        // Network mode connects to the controller at the address typed in the
                        // dialog; the frames are the same as on the serial port.
                        string address = dialog.NetworkAddress.Text;
                        bool connected = false;
                        // ConstructSocket runs off the UI thread. The address was copied from the
                        // TextBox beforehand because WPF controls can only be read on the thread
                        // that owns them.
                        await Task.Factory.StartNew(() => { connected = devClass.ConstructSocket(address); });
                        if (!connected)
                        {
                            Console.WriteLine("Fail!");
                            dialog.ConnectionResult = 1;
                            ex.Handled = false;
                            return;
                        }
                    }
                    else
                    {
                        // The port is opened at 115200 baud with SerialPort's default framing and
                        // is handed to devClass only after Open succeeds.
                        selectedPortName = dialog.SerialPortName.Text;
                        sp = new System.IO.Ports.SerialPort(selectedPortName, 115200);
                        try
                        {
                            // Any exception from Open, such as a missing or busy port, counts as a
                            // failed attempt.
                            sp.Open();
                        }
                        catch
                        {
                            Console.WriteLine("Fail!");
                            dialog.ConnectionResult = 1;
                            ex.Handled = false;
                            return;
                        }
                        devClass.SerialPort = sp;
                    }
                    bool result = false;
                    // The full read runs on a worker thread so the window stays responsive. Its
                    // result decides between keeping the dialog open and enabling the tabs.
                    await Task.Factory.StartNew(() =>
                    {
                        result = devClass.ReadParameters(ReadLevel.ReadAll);
                    }
                    );

                    if (!result)
                    {
                        Console.WriteLine("Fail!");
                        dialog.ConnectionResult = 1;
                        ex.Handled = false;
                        // The port or connection is closed after a failed read, so a retry can
                        // open it again.
                        if (sp != null) sp.Close();
                        else { devClass.Client.Close(); devClass.Client = null; }
                        return;
                    }

                    // Properties configuration

                    if (devClass.fwVerIntRepr >= 0x1002D && devClass.LockCode > 0 || demoMode)
                    {
                        // && binds tighter than ||, so the server-mode tabs show for firmware at
                        // or above 0x1002D with a LockCode above 0, or in demo mode.
                        ServerModeTab1.Visibility = Visibility.Visible;
                        ServerModeTab2.Visibility = Visibility.Visible;
                    } else
                    {
                        ServerModeTab1.Visibility = Visibility.Collapsed;
                        ServerModeTab2.Visibility = Visibility.Collapsed;
                    }

                    // The event server tab needs only firmware at or above 0x10034; LockCode is
                    // not checked for it.
                    if (devClass.fwVerIntRepr >= 0x10034 || demoMode)
                    {
                        EventSrvTab.Visibility = Visibility.Visible;
                    } else
                    {
                        EventSrvTab.Visibility = Visibility.Collapsed;
                    }

                    // The SMS tab needs firmware at or above 0x10365 together with a LockCode
                    // above 0.
                    if (devClass.fwVerIntRepr >= 0x10365 && devClass.LockCode > 0 || demoMode)
                    {
                        SMSTAB.Visibility = Visibility.Visible;                        
                    }
                    else
                    {
                        SMSTAB.Visibility = Visibility.Collapsed;                        
                    }

                    // Clearing the gate lets the signal loop start polling. This happens only
                    // after a successful full read.
                    updateBlocked = false;
                }
                
                
                // Reached after success or in demo mode; failed attempts returned earlier with the
                // dialog still shown.
                await DialogManager.HideMetroDialogAsync(this, dialog);
            });

            await DialogManager.ShowMetroDialogAsync(this, dialog);

            // Runs as soon as the dialog is shown, before the user has chosen a mode.
            DataContext = devClass;

            // CyclicSignalLevelUpdate never returns, so this await never completes and no code
            // placed after it in this method would run.
            if (!demoMode) await Task.Factory.StartNew(CyclicSignalLevelUpdate);

        }

        /// <summary>
        /// Re-reads every group on a worker thread with the button disabled. It then repeats the
        /// server-mode and SMS tab checks using the new firmware and LockCode values. The event
        /// server tab keeps the visibility set at connection.
        /// </summary>
        private async void ReadSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSettings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadAll));
            if (devClass.fwVerIntRepr >= 0x1002D && devClass.LockCode > 0)
            {
                ServerModeTab1.Visibility = Visibility.Visible;
                ServerModeTab2.Visibility = Visibility.Visible;
            }
            else
            {
                ServerModeTab1.Visibility = Visibility.Collapsed;
                ServerModeTab2.Visibility = Visibility.Collapsed;
            }

            if (devClass.fwVerIntRepr >= 0x10365 && devClass.LockCode > 0 || demoMode)
            {
                SMSTAB.Visibility = Visibility.Visible;                
            }
            else
            {                
                SMSTAB.Visibility = Visibility.Collapsed;                
            }
            ReadSettings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Runs the Write button of every section whose tab is shown, each through its own
        /// handler, so each keeps its own firmware and write-key checks.
        /// </summary>
        private void WriteSettings_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are taken in this fixed order, so network settings are written first and the
            // splitter config last. Each button must sit inside a TabItem in the logical tree,
            // because the walk below climbs parents until it finds one.
            foreach (var write in new[] { WriteNetworkSettings, WriteSMSSettings, WriteSocket1Settings, WriteSocket2Settings, WriteSocket3Settings,
                WriteSocketEventSettings, WriteServerSettings, WriteServerSettings2, WriteSplitterSettings })
            {
                DependencyObject tab = write;
                while (!(tab is TabItem)) tab = LogicalTreeHelper.GetParent(tab);
                // Sections whose tabs were hidden by the firmware or LockCode checks are skipped.
                // Each handler that runs may still show its own empty write-key prompt, once per
                // section.
                if (((TabItem)tab).Visibility == Visibility.Visible) write.PerformClick();
            }
        }

        /// <summary>
        /// Lets the user pick a firmware file and runs devClass.UpdateFW on a worker thread with
        /// the read and update buttons disabled. It then shows the wait dialog for one second
        /// before enabling the buttons again. Cancelling the file picker changes nothing, and
        /// polling is blocked only once a file is chosen.
        /// </summary>
        private async void FWUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            var pwf = new PleaseWait();
            OpenFileDialog ofd = new OpenFileDialog();
            // Only files with this exact extension are offered in the picker.
            ofd.Filter = "FirmWare (*.40065_zen)|*.40065_zen";
            var result = ofd.ShowDialog();
            if (result.GetValueOrDefault())
            {
                updateBlocked = true;
                ReadSettings.IsEnabled = false;
                FWUpdate.IsEnabled = false;
                await Task.Factory.StartNew(() =>
                {
                    devClass.UpdateFW(ofd.FileName);
                });
                // The wait dialog appears only after UpdateFW has returned and stays for a fixed
                // second; it does not follow device state.
                await DialogManager.ShowMetroDialogAsync(this, pwf);
                await Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                });
                await DialogManager.HideMetroDialogAsync(this, pwf);
                FWUpdate.IsEnabled = true;
                ReadSettings.IsEnabled = true;
                updateBlocked = false;
            }
        }

        /// <summary>
        /// Reads only the server 1 group. The button stays disabled until the worker-thread read
        /// ends, so a second click cannot start an overlapping read, and updateBlocked pauses the
        /// signal poll meanwhile.
        /// </summary>
        private async void ReadSocket1Settings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSocket1Settings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadSocket1));
            ReadSocket1Settings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Same as the server 1 read, for the server 2 group.
        /// </summary>
        private async void ReadSocket2Settings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSocket2Settings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadSocket2));
            ReadSocket2Settings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Same as the server 1 read, for the server 3 group.
        /// </summary>
        private async void ReadSocket3Settings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSocket3Settings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadSocket3));
            ReadSocket3Settings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Writes the server 1 group, passing the address text exactly as shown together with the
        /// write key. An empty key brings up a prompt: Yes goes ahead with the write, and No clears
        /// the gate and returns. The write runs on the UI thread, so the window waits for it.
        /// </summary>
        private void WriteSocket1Settings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            if (string.IsNullOrEmpty(WriteKey.Text))
            {
                if (MessageBox.Show("Write key is empty! Server address structures cannot be written!\r\nContinue?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) { updateBlocked = false; return; }
            }
            devClass.WriteParameters(ReadLevel.ReadSocket1,Socket1Servers.Text, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Same as the server 1 write, for Socket2Servers and the server 2 group.
        /// </summary>
        private void WriteSocket2Settings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            if (string.IsNullOrEmpty(WriteKey.Text))
            {
                if (MessageBox.Show("Write key is empty! Server address structures cannot be written!\r\nContinue?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) { updateBlocked = false; return; }
            }
            devClass.WriteParameters(ReadLevel.ReadSocket2, Socket2Servers.Text, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Same as the server 1 write, for Socket3Servers and the server 3 group.
        /// </summary>
        private void WriteSocket3Settings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;

            if (string.IsNullOrEmpty(WriteKey.Text))
            {
                if (MessageBox.Show("Write key is empty! Server address structures cannot be written!\r\nContinue?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) { updateBlocked = false; return; }
            }
            devClass.WriteParameters(ReadLevel.ReadSocket3, Socket3Servers.Text, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Builds, without touching the device, the SMS command list that would set up server 2,
        /// using slot 1 in every command, and shows it in the SMS dialog. The order is one W4 per
        /// address, W3 for the protocol, WL for the packet timeout, W7 port parameters for some
        /// protocols, W9 for the scheduler, then S1 to save and R to reboot. replyEnabled is fixed
        /// at true, so the digit after each command letter is 1.
        /// </summary>
        private async void Socket2SGenerateSMS_Click(object sender, RoutedEventArgs e)
        {
            bool replyEnabled = true;
            var sgf = new SMSGenForm();
            sgf.Title = "Server 2 config SMS";
            List<KeyValuePair<string, string>> sms = new List<KeyValuePair<string, string>>();

            var addresses = Socket2Servers.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i=0;i<addresses.Length;i++)
            {
                sms.Add(new KeyValuePair<string, string>(string.Format($">W4{(replyEnabled?1:0)};1;{i};{addresses[i].Replace(':',';')};{Socket2Enabled.SelectedIndex}!"),
                   string.Format($"Set Server 2 address {i+1} to {addresses[i]} ({(Socket2Enabled.SelectedIndex>0?"enabled":"disabled")})")
                   ));
            }

            // SelectedValue goes into the command, while the description uses the protocol box's
            // displayed text.
            sms.Add(new KeyValuePair<string, string>(string.Format($">W3{(replyEnabled ? 1 : 0)};1;{Socket2Protocol.SelectedValue}!"),
                   string.Format($"Set Server 2 " +Socket2Protocol.Text + " protocol")
                   ));
            
            sms.Add(new KeyValuePair<string, string>(string.Format($">WL{(replyEnabled ? 1 : 0)};1;{Socket2PacketTimeout.Text}!"),
                  string.Format($"Set Server 2 packet timeout to "+Socket2PacketTimeout.Text+"ms")
                  ));
            // Port parameters are added only when the protocol value parses to 0x64, 0x66, 0x67 or
            // 0x68, so SelectedValue must be an integer string here. Interface, baud and framing
            // are sent as list indexes, not as their displayed values.
            if ((new int[] { 0x64, 0x66, 0x67, 0x68 }).Contains(int.Parse( Socket2Protocol.SelectedValue.ToString() )))
            sms.Add(new KeyValuePair<string, string>(string.Format($">W7{(replyEnabled ? 1 : 0)};1;{Socket2Interface.SelectedIndex};{Socket2Baud.SelectedIndex};{Socket2Framing.SelectedIndex}!"),
                  string.Format($"Set Server 2 port parameters to "+Socket2Interface.Text+" "+Socket2Baud.Text+"  "+Socket2Framing.Text)
                  ));
            // The mask comes from the box text, not from devClass.Socket2SchedulerMask. 'Always
            // online' sends all 32 bits set. Any other text is read as comma-separated bit
            // numbers, each adding 1 << n: '0,2,5' gives 1 + 4 + 32 = 37. Entries are summed
            // rather than ORed, so '3,3' gives 16. int.Parse accepts spaces around a number, but
            // other text throws.
            UInt32 schedulerMask = 0;

            if (Socket2Scheduler.Text.Contains("Always online"))
                schedulerMask = 0xFFFFFFFF;
            else
            {
                var values = Socket2Scheduler.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var val in values) { schedulerMask += (UInt32)(1 << int.Parse(val)); }
            }
            sgf.Close.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sgf));
            sgf.SMSText.ItemsSource = sms;
            // W9, S1 and R always close the list, in that order.
            sms.Add(new KeyValuePair<string, string>(string.Format($">W9{(replyEnabled ? 1 : 0)};1;{schedulerMask}!"),
                "Set Server 2 scheduler"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">S1!"),
                "Save settings"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">R!"),
               "Reboot device"));
            await DialogManager.ShowMetroDialogAsync(this, sgf);
        }

        /// <summary>
        /// Same command sequence as for server 2, using slot 2 in each command and the Socket3
        /// controls.
        /// </summary>
        private async void Socket3SGenerateSMS_Click(object sender, RoutedEventArgs e)
        {
            bool replyEnabled = true;
            var sgf = new SMSGenForm();
            sgf.Title = "Server 3 config SMS";
            List<KeyValuePair<string, string>> sms = new List<KeyValuePair<string, string>>();

            var addresses = Socket3Servers.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < addresses.Length; i++)
            {
                sms.Add(new KeyValuePair<string, string>(string.Format($">W4{(replyEnabled?1:0)};2;{i};{addresses[i].Replace(':', ';')};{Socket3Enabled.SelectedIndex}!"),
                   string.Format($"Set Server 3 address {i + 1} to {addresses[i]} ({(Socket3Enabled.SelectedIndex > 0 ? "enabled" : "disabled")})")
                   ));
            }

            sms.Add(new KeyValuePair<string, string>(string.Format($">W3{(replyEnabled ? 1 : 0)};2;{Socket3Protocol.SelectedValue}!"),
                   string.Format($"Set Server 3 " + Socket3Protocol.Text + " protocol")
                   ));
            sms.Add(new KeyValuePair<string, string>(string.Format($">WL{(replyEnabled ? 1 : 0)};2;{Socket3PacketTimeout.Text}!"),
                  string.Format($"Set Server 3 packet timeout to " + Socket3PacketTimeout.Text + "ms")
                  ));
            if ((new int[] { 0x64, 0x66, 0x67, 0x68 }).Contains(int.Parse(Socket3Protocol.SelectedValue.ToString())))
                sms.Add(new KeyValuePair<string, string>(string.Format($">W7{(replyEnabled ? 1 : 0)};2;{Socket3Interface.SelectedIndex};{Socket3Baud.SelectedIndex};{Socket3Framing.SelectedIndex}!"),
                  string.Format($"Set Server 3 port parameters to " + Socket3Interface.Text + " " + Socket3Baud.Text + "  " + Socket3Framing.Text)
                  ));


            UInt32 schedulerMask = 0;

            if (Socket3Scheduler.Text.Contains("Always online"))
                schedulerMask = 0xFFFFFFFF;
            else
            {
                var values = Socket3Scheduler.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Same bit-sum rule as for server 2: '1,4' gives 2 + 16 = 18.
                foreach (var val in values) { schedulerMask += (UInt32)(1 << int.Parse(val)); }
            }
            sgf.Close.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sgf));
            sgf.SMSText.ItemsSource = sms;
            sms.Add(new KeyValuePair<string, string>(string.Format($">W9{(replyEnabled ? 1 : 0)};2;{schedulerMask}!"),
                "Set Server 3 scheduler"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">S1!"),
                "Save settings"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">R!"),
               "Reboot device"));
            await DialogManager.ShowMetroDialogAsync(this, sgf);
        }

        /// <summary>
        /// Same command sequence as for server 2, using slot 0 in each command and the Socket1
        /// controls.
        /// </summary>
        private async void Socket1SGenerateSMS_Click(object sender, RoutedEventArgs e)
        {
            bool replyEnabled = true;
            var sgf = new SMSGenForm();
            sgf.Title = "Server 1 config SMS";
            List<KeyValuePair<string, string>> sms = new List<KeyValuePair<string, string>>();

            var addresses = Socket1Servers.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < addresses.Length; i++)
            {
                // The description numbers addresses from 1 while the command uses i from 0, so the
                // third entry is 'address 3' in the text but index 2 in the command.
                sms.Add(new KeyValuePair<string, string>(string.Format($">W4{(replyEnabled?1:0)};0;{i};{addresses[i].Replace(':', ';')};{Socket1Enabled.SelectedIndex}!"), string.Format($"Set Server 1 address {i + 1} to {addresses[i]} ({(Socket1Enabled.SelectedIndex > 0 ? "enabled" : "disabled")})")));
                           
                                    
                                
            }

            sms.Add(new KeyValuePair<string, string>(string.Format($">W3{(replyEnabled ? 1 : 0)};0;{Socket1Protocol.SelectedValue}!"),
                   string.Format($"Set Server 1 " + Socket1Protocol.Text + " protocol")
                   ));
            sms.Add(new KeyValuePair<string, string>(string.Format($">WL{(replyEnabled ? 1 : 0)};0;{Socket1PacketTimeout.Text}!"),
                  string.Format($"Set Server 1 packet timeout to " + Socket1PacketTimeout.Text + "ms")
                  ));
            if ((new int[] { 0x64, 0x66, 0x67, 0x68 }).Contains(int.Parse( Socket1Protocol.SelectedValue.ToString() )))                
                sms.Add(new KeyValuePair<string, string>(string.Format($">W7{(replyEnabled ? 1 : 0)};0;{Socket1Interface.SelectedIndex};{Socket1Baud.SelectedIndex};{Socket1Framing.SelectedIndex}!"),
                  string.Format($"Set Server 1 port parameters to " + Socket1Interface.Text + " " + Socket1Baud.Text + "  " + Socket1Framing.Text)
                  ));
            UInt32 schedulerMask = 0;

            if (Socket1Scheduler.Text.Contains("Always online"))
                schedulerMask = 0xFFFFFFFF;
            else
            {
                var values = Socket1Scheduler.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var val in values) { schedulerMask += (UInt32)(1 << int.Parse(val)); }
            }
            sgf.SMSText.ItemsSource = sms;
            sgf.Close.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sgf));
            sms.Add(new KeyValuePair<string, string>(string.Format($">W9{(replyEnabled ? 1 : 0)};0;{schedulerMask}!"),
                "Set Server 1 scheduler"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">S1!"),
                "Save settings"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">R!"),
               "Reboot device"));
            await DialogManager.ShowMetroDialogAsync(this, sgf);
        }

        /// <summary>
        /// Writes the network group with the write key; no address text is passed. The empty-key
        /// prompt comes before updateBlocked is set, so declining leaves the gate untouched.
        /// </summary>
        private void WriteNetworkSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            if (string.IsNullOrEmpty(WriteKey.Text))
            {
                if (MessageBox.Show("Write key is empty! AUTH structures cannot be written!\r\nContinue?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            }
            updateBlocked = true;
            devClass.WriteParameters(ReadLevel.ReadNetworkParameters, null, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Same pattern as the socket reads, for the network group.
        /// </summary>
        private async void ReadNetworkSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadNetworkSettings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadNetworkParameters));
            ReadNetworkSettings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Builds the GPRS command W6 and, if a number is entered, WO for the SMS center, followed
        /// by S1 and R. An empty APN, login or password is sent as a single space so the
        /// ';'-separated fields keep their positions. Example: APN 'internet' with empty login and
        /// password and AuthMode index 0 gives '&gt;W61;internet; ; ;0!'.
        /// </summary>
        private async void NetworkSGenerateSMS_Click(object sender, RoutedEventArgs e)
        {
            bool replyEnabled = true;
            var sgf = new SMSGenForm();
            sgf.Title = "Network config SMS";
            List<KeyValuePair<string, string>> sms = new List<KeyValuePair<string, string>>();

            sgf.SMSText.ItemsSource = sms;
            sgf.Close.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sgf));

            sms.Add(new KeyValuePair<string, string>(string.Format($">W6{(replyEnabled ? 1 : 0)};{(APN.Text.Length>0?APN.Text:" ")};{(Login.Text.Length > 0 ? Login.Text : " ")};{(Password.Text.Length > 0 ? Password.Text : " ")};{AuthMode.SelectedIndex}!"),
                "Set GPRS Settings"));
            // With an empty center number, no WO line is produced.
            if (!string.IsNullOrEmpty(SMSCenterNumber.Text)) sms.Add(new KeyValuePair<string, string>(string.Format($">WO{(replyEnabled ? 1 : 0)};{SMSCenterNumber.Text}!"),
                "Set SMS service center number"));                                      
            sms.Add(new KeyValuePair<string, string>(string.Format($">S1!"),
                "Save settings"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">R!"),
               "Reboot device"));
            await DialogManager.ShowMetroDialogAsync(this, sgf);
        }

        /// <summary>
        /// The key text is copied on the UI thread before the worker task, because the TextBox can
        /// only be read from its own thread. Tab visibility is not checked again here; a Read
        /// settings click reruns the LockCode checks.
        /// </summary>
        private async void UnLock_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            string key = UnlockKey.Text;
            await Task.Factory.StartNew(() =>
            {
                devClass.UnLockDevice(key);
            });
            updateBlocked = false;
        }

        /// <summary>
        /// Opens the identification selector seeded with devClass.Socket2IdentificationParameters.
        /// OK stores the selector's result back, calls RefreshIdentFields and logs the bytes as hex
        /// to the console. Cancel leaves the stored value as it was.
        /// </summary>
        private async void Socket2SelectIdParameters(object sender, RoutedEventArgs e)
        {
            var ipsf = new IdentificationParametersSelector();
            ipsf.SelectedMask = devClass.Socket2IdentificationParameters;
            ipsf.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, ipsf));
            ipsf.OK.Click += new RoutedEventHandler((o, ex) => {
                devClass.Socket2IdentificationParameters = ipsf.GetParameters();
                devClass.RefreshIdentFields();
                DialogManager.HideMetroDialogAsync(this, ipsf);
                Console.WriteLine(BitConverter.ToString(devClass.Socket2IdentificationParameters));
            });
            await DialogManager.ShowMetroDialogAsync(this, ipsf);
        }

        /// <summary>
        /// Same as the server 2 selector, for Socket3IdentificationParameters.
        /// </summary>
        private async void Socket3SelectIdParameters(object sender, RoutedEventArgs e)
        {
            var ipsf = new IdentificationParametersSelector();
            ipsf.SelectedMask = devClass.Socket3IdentificationParameters;
            ipsf.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, ipsf));
            ipsf.OK.Click += new RoutedEventHandler((o, ex) => {
                devClass.Socket3IdentificationParameters = ipsf.GetParameters();
                devClass.RefreshIdentFields();
                DialogManager.HideMetroDialogAsync(this, ipsf);
                Console.WriteLine(BitConverter.ToString(devClass.Socket3IdentificationParameters));
            });
            await DialogManager.ShowMetroDialogAsync(this, ipsf);
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, starting at even indexes: '0A1F' gives
        /// {0x0A, 0x1F}. The length must be even, because with an odd length the last Substring
        /// runs past the end and throws. An empty string gives an empty array.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Preview input handler: typed text that is not all hex digits is marked handled, so it
        /// never reaches the box.
        /// </summary>
        private void CustomIdTextChanged(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsHex(e.Text);
        }

        /// <summary>
        /// The pattern is anchored and uses *, so an empty string also counts as hex. A new Regex
        /// is built on every call.
        /// </summary>
        private bool IsHex(string text)
        {
            Regex regex = new Regex("^[0-9A-Fa-f]*$");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Folder shown in the file list, relative to the device root, where an empty string means
        /// the root. Paths are built with Path.Combine, so parts are joined with backslashes.
        /// </summary>
        string CurrentPath = "";

        /// <summary>
        /// Lists the current folder on the UI thread and binds the result straight to the grid.
        /// </summary>
        private void ReadFileList_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            var files = devClass.GetFileList(CurrentPath);
            FileSystemItems.ItemsSource = files;
            updateBlocked = false;
        }

        /// <summary>
        /// Reads the selected entry's full Size from the current folder and, if data comes back,
        /// asks where to save it locally. No selection or a null read does nothing, and cancelling
        /// the save dialog discards the data. Path.GetFileName keeps only the last part of the
        /// name, so the path always stays inside CurrentPath.
        /// </summary>
        private void DownloadFile_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            var selectedItem = (FileSystemItems.SelectedItem as FileEntity);
            if (selectedItem == null) return;
            updateBlocked = true;

            byte[] data = devClass.ReadFileData(Path.Combine(CurrentPath, Path.GetFileName(selectedItem.Name)), selectedItem.Size, 0x210, true);
            if (data != null)
            {
                var dlgFile = new SaveFileDialog() { FileName = selectedItem.Name };
                if (dlgFile.ShowDialog().GetValueOrDefault())
                {
                    File.WriteAllBytes(dlgFile.FileName, data);
                }                
            }
            updateBlocked = false;
        }

        /// <summary>
        /// Sends a whole local file into the current device folder under its own file name.
        /// Cancelling the picker clears the gate without writing anything.
        /// </summary>
        private void UploadFile_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            var dlg = new Microsoft.Win32.OpenFileDialog();
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                var fileName = dlg.FileName;
                byte[] data = File.ReadAllBytes(fileName);
                devClass.WriteFileData(Path.Combine(CurrentPath, Path.GetFileName(fileName)), (uint)data.Length, data, 0x210);
            }
            updateBlocked = false;
        }

        /// <summary>
        /// Deletes the selected entry from the current folder. With nothing selected, the name
        /// falls back to 'update.bin', so that file in the current folder is the one deleted.
        /// </summary>
        private void DeleteFile_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            var selectedItem = (FileSystemItems.SelectedItem as FileEntity);            
            var delResult = devClass.DeleteFile(Path.Combine(CurrentPath, Path.GetFileName(selectedItem?.Name??"update.bin")));
            updateBlocked = false;
        }

        /// <summary>
        /// Writes a local file into ZenApps, adds a 36-byte entry for it to ZenApps\ZenFL.txt in
        /// the first free slot, then calls UpdateZVM. Free slots are taken from AppsItems, so the
        /// app list must have been read first for the slot search to see the entries on the device.
        /// </summary>
        private void UPLoadAppFile_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            var dlg = new Microsoft.Win32.OpenFileDialog();
            string fileName = "";
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                fileName = dlg.FileName;
                byte[] data = File.ReadAllBytes(fileName);
                devClass.WriteFileData("ZenApps\\" + Path.GetFileName(fileName), (uint)data.Length, data, 0x210);

            } else
            {
                updateBlocked = false;
                return;
            }

            // The list entry is 0x24 = 36 bytes. The ASCII path starts at offset 0 and a
            // little-endian UInt32 82000 sits at offset 32; the rest stays zero.
            byte[] flData = new byte[0x24];
            // The path must fit in 32 bytes: bytes from offset 32 are overwritten by the size on
            // the next line, and a path longer than 36 bytes makes CopyTo throw.
            Encoding.ASCII.GetBytes("ZenApps\\" + Path.GetFileName(fileName)).CopyTo(flData, 0);
            BitConverter.GetBytes((UInt32)82000).CopyTo(flData, 32);
            // The entry goes into the first slot that no listed app holds, so the other entries
            // of ZenFL.txt stay, passing 0x206 instead of the 0x210 used elsewhere.
            var listed = (AppsItems.ItemsSource as List<AppEntity>) ?? new List<AppEntity>();
            // Slot search example: listed apps numbered 0, 1 and 3 give slot 2, written at byte
            // offset 2 * 36 = 72.
            int slot = 0;
            while (listed.Any(a => a.AppNumber == slot)) slot++;
            var writeResult = devClass.WriteFileData("ZenApps\\ZenFL.txt", 36, flData, (UInt16)(slot * 36), 0x206);
            // UpdateZVM is called only after both the app file and its list entry are written.
            devClass.UpdateZVM();
            updateBlocked = false;
        }
        /// <summary>
        /// Mouse handler on the file grid: a named entry is appended to CurrentPath and the new
        /// folder is listed, while '.' and '..' both move up one level.
        /// </summary>
        private void NavigateFileSystem(object sender, MouseButtonEventArgs e)
        {
            if (demoMode) return;
            var selectedItem = (((DataGrid)sender).SelectedItem as FileEntity);
            if (selectedItem == null) return;
            updateBlocked = true;
            Console.WriteLine(BitConverter.ToString(Encoding.ASCII.GetBytes(selectedItem.Name)));
            if (selectedItem.Name != "." && selectedItem.Name != "..")
            {
                CurrentPath = Path.Combine(CurrentPath, selectedItem.Name);
                Console.WriteLine(CurrentPath);
                var files = devClass.GetFileList(CurrentPath);
                FileSystemItems.ItemsSource = files;
            }
            else
            {
                // Moving up with a separator present drops the last part through
                // Path.GetDirectoryName, so 'A\B' becomes 'A'. Without a separator, the path
                // resets to '', the root.
                if (CurrentPath.Count(a => a == '\\' || a == '/') > 0)
                {
                    CurrentPath = Path.GetDirectoryName(CurrentPath);
                    Console.WriteLine(CurrentPath);
                }
                else
                {
                    CurrentPath = "";                
                }
                var files = devClass.GetFileList(CurrentPath);
                FileSystemItems.ItemsSource = files;

            }
            updateBlocked = false;
        }

        /// <summary>
        /// Reads the first 0x56 = 86 bytes of the app file and copies its header fields into the
        /// entry. Bytes 1, 2 and 3 are the speed, format and interface codes, and bytes 4 to 35
        /// hold the archive file name with trailing NULs trimmed. The 16-bit values at 0x24 and
        /// 0x26 are the record size and period. These offsets match what AddNewApp_Click writes,
        /// for example the period at 38 = 0x26.
        /// </summary>
        void FillAppInfo(ref AppEntity app)
        {
            var result = devClass.ReadFileData((app.AppFileName), 0x56, 0x800, true);
            // An app file that cannot be read keeps only its list fields.
            if (result == null) return;
            byte speedcode = result[1];
            byte formatcode = result[2];
            byte interfacecode = result[3];
            string arcfilename = Encoding.ASCII.GetString(result, 4, 32).Trim('\0');

            UInt16 recsize = result.XFGetUInt16(0x24, false);
            UInt16 fstreclen = result.XFGetUInt16(0x28, false);
            UInt16 period = result.XFGetUInt16(0x26, false);

            // The stored record size is 4 more than the value in the file, so 60 in the file shows
            // as 64.
            app.RecSize = (UInt16)(recsize+4);
            app.ArcFileName = arcfilename;
            app.SpeedCode = speedcode;
            app.FormatCode = formatcode;
            app.InterfaceCode = interfacecode;
            app.Period = period;
        }

        /// <summary>
        /// Reads 288 bytes of ZenFL.txt, room for 8 entries of 36 bytes, and builds one AppEntity
        /// per entry with a non-empty name, filling each from its own app file. A null read, or a
        /// reply of 36 bytes or less, gives an empty list.
        /// </summary>
        private void ReadAppList_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            var result = new List<AppEntity>();
            var appdatalist = devClass.ReadFileData("ZenApps\\ZenFL.txt", 288, 2048, false);
            if (appdatalist != null)
            {
                Console.WriteLine("AppList: {0}", BitConverter.ToString(appdatalist));

                if (appdatalist.Length > 36)
                    for (int i = 0; i < appdatalist.Length - 2; i += 36)
                    {
                        // AppNumber is the slot, i / 36, so gaps keep their numbering: entries in
                        // slots 0 and 2 get AppNumber 0 and 2. With a full 288-byte reply, i runs
                        // 0, 36, ..., 252.
                        var entity = new AppEntity()
                        {
                            AppFileName = Encoding.ASCII.GetString(appdatalist, i, 32).Trim('\0'),
                            ArcFileSize = appdatalist.XFGetUInt32((ushort)(i + 32), false),
                            AppNumber = i / 36                            
                        };
                        
                        // Slots cleared by RemoveApp_Click are all zero, so their trimmed name is
                        // empty and they are skipped.
                        if (!string.IsNullOrEmpty(entity.AppFileName)) 
                        {
                            FillAppInfo(ref entity);
                            result.Add(entity);
                        }
                    }
            }
            AppsItems.ItemsSource = result;
            updateBlocked = false;
        }

        /// <summary>
        /// On Save, patches the header of the chosen local app file with the form values, writes it
        /// into ZenApps, writes its ZenFL.txt entry at the slot chosen in AppNumber, and calls
        /// UpdateZVM. Unlike the plain app upload, the slot comes from the form, so any entry
        /// already in that slot is replaced.
        /// </summary>
        private async void AddNewApp_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            var naf = new NewAppForm();
            naf.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, naf));
            naf.Save.Click += new RoutedEventHandler((o, ex) => {
                updateBlocked = true;
                byte[] nameArray = new byte[32];
                string fileName = naf.AppFilePath.Text;

                // The file must be at least 54 bytes long, since the last field written ends at
                // offset 46 + 8.
                var appData = File.ReadAllBytes(fileName);                

                // Bytes 0 to 3 receive the app number, baud, format and interface as list indexes.
                appData[0] = (byte)naf.AppNumber.SelectedIndex;
                appData[1] = (byte)naf.BaudRate.SelectedIndex;
                appData[2] = (byte)naf.Format.SelectedIndex;
                appData[3] = (byte)naf.Interface.SelectedIndex;
                // The archive name is copied into a zeroed 32-byte buffer, so shorter names are
                // NUL-padded, and a name longer than 32 bytes makes CopyTo throw.
                Encoding.ASCII.GetBytes(naf.ArcFileName.Text).CopyTo(nameArray, 0);
                nameArray.CopyTo(appData, 4);
                // The period goes at offset 38 and the MQTT index at 42, both as 16-bit values in
                // host byte order. UInt16.Parse throws on text outside 0 to 65535.
                BitConverter.GetBytes(UInt16.Parse(naf.Period.Text)).CopyTo(appData, 38);
                BitConverter.GetBytes((UInt16)naf.MQTT.SelectedIndex).CopyTo(appData, 42);

                // The net address is an unsigned 64-bit number. On a little-endian host, reversing
                // the bytes stores it big-endian at offset 46, so 1 becomes 00 00 00 00 00 00 00
                // 01.
                BitConverter.GetBytes(UInt64.Parse(naf.NetAddress.Text)).Reverse().ToArray().CopyTo(appData, 46);

                devClass.WriteFileData("ZenApps\\" + Path.GetFileName(fileName), (uint)appData.Length, appData, 0x210);
                var itemNumber = naf.AppNumber.SelectedIndex;
                
                byte[] fileEntry = new byte[0x24];
                Encoding.ASCII.GetBytes("ZenApps\\" + Path.GetFileName(fileName)).CopyTo(fileEntry, 0);
                // The list entry holds the ZenApps path at offset 0 and ArcSize as a 32-bit number
                // at offset 32, and it goes at byte offset AppNumber * 36.
                BitConverter.GetBytes((UInt32)naf.ArcSize.Value).CopyTo(fileEntry, 32);
                var result = devClass.WriteFileData("ZenApps\\ZenFL.txt", 36, fileEntry, (UInt16)(itemNumber*36), 0x210);

                devClass.UpdateZVM();
                updateBlocked = false;
                DialogManager.HideMetroDialogAsync(this, naf);
            });
            await DialogManager.ShowMetroDialogAsync(this, naf);
        }

        /// <summary>
        /// Removing an app clears its 36-byte list slot and its 4-byte slot in Index.idx, deletes
        /// the app and archive files, refreshes the app runtime, then re-reads the list. Unlike the
        /// other device actions, this handler has no demoMode check.
        /// </summary>
        private void RemoveApp_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = (AppsItems.SelectedItem as AppEntity);
            if (selectedItem != null)
            {
                updateBlocked = true;
                var itemNumber = selectedItem.AppNumber;
                // Example: AppNumber 2 clears list bytes 72 to 107 and Index.idx bytes 8 to 11.
                var delResult = devClass.WriteFileData("ZenApps\\ZenFL.txt", 36, new byte[36], (ushort)(itemNumber * 36), 0x210);
                var delIndex = devClass.WriteFileData("ZenApps\\Index.idx", 4, new byte[4], (ushort)(itemNumber * 4), 0x210);
                devClass.DeleteFile(selectedItem.AppFileName);
                devClass.DeleteFile(selectedItem.ArcFileName);
                devClass.UpdateZVM();
                updateBlocked = false;
                // The list is read again last, so the grid no longer shows the removed entry.
                ReadAppList.PerformClick();
            }
        }

        private void Socket_ServerSelectClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Writes the server mode 1 group using the ServerBinding text. Firmware below 0x1002D
        /// returns silently, and no empty-key prompt is shown here, unlike the socket writes.
        /// </summary>
        private void WriteServerSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode || devClass.fwVerIntRepr < 0x1002D) return;
            updateBlocked = true;
            devClass.WriteParameters(ReadLevel.ReadServer, ServerBinding.Text, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Same pattern as the socket reads, for the server mode 1 group.
        /// </summary>
        private async void ReadServerSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadServerSettings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadServer));
            ReadServerSettings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Builds the server mode 1 commands with slot 3: one W4 per address, WL for the packet
        /// timeout, then W7 port parameters without any protocol check, followed by S1 and R. No
        /// protocol or scheduler command is produced for server mode.
        /// </summary>
        private async void ServerGenerateSMS_Click(object sender, RoutedEventArgs e)
        {
            bool replyEnabled = true;
            var sgf = new SMSGenForm();
            sgf.Title = "Server Mode 1 config SMS";
            List<KeyValuePair<string, string>> sms = new List<KeyValuePair<string, string>>();

            var addresses = ServerBinding.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < addresses.Length; i++)
            {
                sms.Add(new KeyValuePair<string, string>(string.Format($">W4{(replyEnabled?1:0)};3;{i};{addresses[i].Replace(':', ';')};{ServerEnabled.SelectedIndex}!"), string.Format($"Set Server mode address {i + 1} to {addresses[i]} ({(ServerEnabled.SelectedIndex > 0 ? "enabled" : "disabled")})")));
                                    
                                
            }

            sms.Add(new KeyValuePair<string, string>(string.Format($">WL{(replyEnabled ? 1 : 0)};3;{ServerPacketTimeout.Text}!"),
                  string.Format($"Set Server mode 1 packet timeout to " + ServerPacketTimeout.Text + "ms")
                  ));

            sms.Add(new KeyValuePair<string, string>(string.Format($">W7{(replyEnabled ? 1 : 0)};3;{ServerInterface.SelectedIndex};{ServerBaud.SelectedIndex};{ServerFraming.SelectedIndex}!"),
                  string.Format($"Set Server mode 1 port parameters to " + ServerInterface.Text + " " + ServerBaud.Text + "  " + ServerFraming.Text)
                  ));
            
            sgf.SMSText.ItemsSource = sms;
            sgf.Close.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sgf));
            
            sms.Add(new KeyValuePair<string, string>(string.Format($">S1!"),
                "Save settings"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">R!"),
               "Reboot device"));
            await DialogManager.ShowMetroDialogAsync(this, sgf);
        }

        /// <summary>
        /// Same as the server mode 1 write, for ServerBinding2 and the ReadServer2 group.
        /// </summary>
        private void WriteServerSettings2_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode || devClass.fwVerIntRepr < 0x1002D) return;
            updateBlocked = true;
            devClass.WriteParameters(ReadLevel.ReadServer2, ServerBinding2.Text, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Same pattern as the socket reads, for the server mode 2 group.
        /// </summary>
        private async void ReadServerSettings2_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadServerSettings2.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadServer2));
            ReadServerSettings2.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Same command sequence as server mode 1, with slot 4 and the controls whose names end in
        /// 2.
        /// </summary>
        private async void ServerGenerateSMS2_Click(object sender, RoutedEventArgs e)
        {
            bool replyEnabled = true;
            var sgf = new SMSGenForm();
            sgf.Title = "Server Mode 2 config SMS";
            List<KeyValuePair<string, string>> sms = new List<KeyValuePair<string, string>>();

            var addresses = ServerBinding2.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < addresses.Length; i++)
            {
                sms.Add(new KeyValuePair<string, string>(string.Format($">W4{(replyEnabled?1:0)};4;{i};{addresses[i].Replace(':', ';')};{ServerEnabled2.SelectedIndex}!"), string.Format($"Set Server mode address {i + 1} to {addresses[i]} ({(ServerEnabled2.SelectedIndex > 0 ? "enabled" : "disabled")})")));
                                    
              
            }

            sms.Add(new KeyValuePair<string, string>(string.Format($">WL{(replyEnabled ? 1 : 0)};4;{ServerPacketTimeout2.Text}!"),
                  string.Format($"Set Server mode 2 packet timeout to " + ServerPacketTimeout2.Text + "ms")
                  ));


            sms.Add(new KeyValuePair<string, string>(string.Format($">W7{(replyEnabled ? 1 : 0)};4;{ServerInterface2.SelectedIndex};{ServerBaud2.SelectedIndex};{ServerFraming2.SelectedIndex}!"),
                  string.Format($"Set Server mode 2 port parameters to " + ServerInterface2.Text + " " + ServerBaud2.Text + "  " + ServerFraming2.Text)
                  ));
            sgf.Close.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sgf));
            sgf.SMSText.ItemsSource = sms;

            sms.Add(new KeyValuePair<string, string>(string.Format($">S1!"),
                "Save settings"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">R!"),
               "Reboot device"));
            await DialogManager.ShowMetroDialogAsync(this, sgf);
        }

        /// <summary>
        /// Builds the SMS commands for the event server, slot 5. The event server has no port
        /// settings, so no W7 or WL is sent; otherwise the same rules apply as for server 2.
        /// </summary>
        private async void SocketEventSGenerateSMS_Click(object sender, RoutedEventArgs e)
        {
            bool replyEnabled = true;
            var sgf = new SMSGenForm();
            sgf.Title = "Event server config SMS";
            List<KeyValuePair<string, string>> sms = new List<KeyValuePair<string, string>>();

            var addresses = SocketEventServers.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < addresses.Length; i++)
            {
                sms.Add(new KeyValuePair<string, string>(string.Format($">W4{(replyEnabled?1:0)};5;{i};{addresses[i].Replace(':', ';')};{SocketEventEnabled.SelectedIndex}!"), string.Format($"Set Event server address {i + 1} to {addresses[i]} ({(SocketEventEnabled.SelectedIndex > 0 ? "enabled" : "disabled")})")));
            }

            sms.Add(new KeyValuePair<string, string>(string.Format($">W3{(replyEnabled ? 1 : 0)};5;{SocketEventsProtocol.SelectedValue}!"),
                   string.Format($"Set Event server " + SocketEventsProtocol.Text + " protocol")
                   ));
            // Same mask rule as the socket handlers: 'Always online' gives all bits set, and '1,4'
            // gives 2 + 16 = 18.
            UInt32 schedulerMask = 0;

            if (SocketEventScheduler.Text.Contains("Always online"))
                schedulerMask = 0xFFFFFFFF;
            else
            {
                var values = SocketEventScheduler.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var val in values) { schedulerMask += (UInt32)(1 << int.Parse(val)); }
            }
            sgf.SMSText.ItemsSource = sms;
            sgf.Close.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sgf));
            sms.Add(new KeyValuePair<string, string>(string.Format($">W9{(replyEnabled ? 1 : 0)};5;{schedulerMask}!"),
                "Set Event server scheduler"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">S1!"),
                "Save settings"));
            sms.Add(new KeyValuePair<string, string>(string.Format($">R!"),
               "Reboot device"));
            await DialogManager.ShowMetroDialogAsync(this, sgf);
        }

        /// <summary>
        /// Unlike the other reads, this one runs on the UI thread and does not disable its button,
        /// so the window waits until the read finishes.
        /// </summary>
        private void ReadSocketEventSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            devClass.ReadParameters(ReadLevel.ReadEventServer);
            updateBlocked = false;
        }

        /// <summary>
        /// Writes the event server group with the SocketEventServers text. As in the network write,
        /// the empty-key prompt comes before the gate is set.
        /// </summary>
        private void WriteSocketEventSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            if (string.IsNullOrEmpty(WriteKey.Text))
            {
                if (MessageBox.Show("Write key is empty! Server address structures cannot be written!\r\nContinue?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            }
            updateBlocked = true;
            devClass.WriteParameters(ReadLevel.ReadEventServer, SocketEventServers.Text, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Same address dialog flow as for servers 1 to 3, reading and writing SocketEventServers.
        /// </summary>
        private async void SocketEvent_ServerSelectClick(object sender, RoutedEventArgs e)
        {
            var saf = new SocketAddressForm();
            var addresses = SocketEventServers.Text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Extend windows with server address additional blocks for new fw

            if (devClass.fwVerIntRepr < 0x1001C)
            {
                saf.Address4.Visibility = Visibility.Collapsed;
                saf.Address5.Visibility = Visibility.Collapsed;
                saf.Address6.Visibility = Visibility.Collapsed;
                saf.Address7.Visibility = Visibility.Collapsed;
                saf.Address8.Visibility = Visibility.Collapsed;
                saf.Address4Label.Visibility = Visibility.Collapsed;
                saf.Address5Label.Visibility = Visibility.Collapsed;
                saf.Address6Label.Visibility = Visibility.Collapsed;
                saf.Address7Label.Visibility = Visibility.Collapsed;
                saf.Address8Label.Visibility = Visibility.Collapsed;
                if (addresses.Length >= 3)
                {

                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                }
                else
                {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                }
            }
            else
            {
                saf.Address4.Visibility = Visibility.Visible;
                saf.Address5.Visibility = Visibility.Visible;
                saf.Address6.Visibility = Visibility.Visible;
                saf.Address7.Visibility = Visibility.Visible;
                saf.Address8.Visibility = Visibility.Visible;
                saf.Address4Label.Visibility = Visibility.Visible;
                saf.Address5Label.Visibility = Visibility.Visible;
                saf.Address6Label.Visibility = Visibility.Visible;
                saf.Address7Label.Visibility = Visibility.Visible;
                saf.Address8Label.Visibility = Visibility.Visible;
                if (addresses.Length >= 8)
                {

                    saf.Address1.Text = addresses[0];
                    saf.Address2.Text = addresses[1];
                    saf.Address3.Text = addresses[2];
                    saf.Address4.Text = addresses[3];
                    saf.Address5.Text = addresses[4];
                    saf.Address6.Text = addresses[5];
                    saf.Address7.Text = addresses[6];
                    saf.Address8.Text = addresses[7];
                }
                else
                {
                    saf.Address1.Text = "0.0.0.0:0";
                    saf.Address2.Text = "0.0.0.0:0";
                    saf.Address3.Text = "0.0.0.0:0";
                    saf.Address4.Text = "0.0.0.0:0";
                    saf.Address5.Text = "0.0.0.0:0";
                    saf.Address6.Text = "0.0.0.0:0";
                    saf.Address7.Text = "0.0.0.0:0";
                    saf.Address8.Text = "0.0.0.0:0";
                }
            }

            saf.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, saf));
            saf.Save.Click += new RoutedEventHandler((o, ex) => {
                if (devClass.fwVerIntRepr < 0x1001C)
                {
                    SocketEventServers.Text = saf.Address1.Text;
                    SocketEventServers.Text += "\t" + saf.Address2.Text;
                    SocketEventServers.Text += "\t" + saf.Address3.Text;
                }
                else
                {
                    SocketEventServers.Text = saf.Address1.Text;
                    SocketEventServers.Text += "\t" + saf.Address2.Text;
                    SocketEventServers.Text += "\t" + saf.Address3.Text;
                    SocketEventServers.Text += "\t" + saf.Address4.Text;
                    SocketEventServers.Text += "\t" + saf.Address5.Text;
                    SocketEventServers.Text += "\t" + saf.Address6.Text;
                    SocketEventServers.Text += "\t" + saf.Address7.Text;
                    SocketEventServers.Text += "\t" + saf.Address8.Text;
                }
                DialogManager.HideMetroDialogAsync(this, saf);
            });
            await DialogManager.ShowMetroDialogAsync(this, saf);
        }

        /// <summary>
        /// Same as the server 1 scheduler handler, storing into SocketEventSchedulerMask, where
        /// 'Always online' again sets bit 31 on the dialog mask.
        /// </summary>
        private async void SocketEvent_SetScheduler(object sender, RoutedEventArgs e)
        {
            var sef = new SchedulerForm();
            if (SocketEventScheduler.Text.Contains("Always online")) sef.AlwaysConnected.IsChecked = true;
            sef.Scheduler.MaskDescription = SocketEventScheduler.Text;
            sef.Cancel.Click += new RoutedEventHandler((o, ex) => DialogManager.HideMetroDialogAsync(this, sef));
            sef.Save.Click += new RoutedEventHandler((o, ex) => {
                if (sef.AlwaysConnected.IsChecked.GetValueOrDefault())
                {
                    SocketEventScheduler.Text = "Always online";
                    devClass.SocketEventSchedulerMask = sef.Scheduler.Mask | 0x80000000;
                }
                else
                {
                    SocketEventScheduler.Text = sef.Scheduler.MaskDescription;
                    devClass.SocketEventSchedulerMask = sef.Scheduler.Mask;
                }
                DialogManager.HideMetroDialogAsync(this, sef);
            });
            await DialogManager.ShowMetroDialogAsync(this, sef);
        }

         
        

        /// <summary>
        /// Sends the text as an AT command. Polling is not blocked.
        /// </summary>
        private void AT_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            devClass.SendATCMD(CoreCMD.Text);
        }

        

        private void WriteSplitterSettings_Click(object sender, RoutedEventArgs e)
        {
            // The parse comes first, so bad text returns before the gate is set. TryParse into
            // uint also rejects negative numbers and values above 4294967295.
            if (demoMode || !uint.TryParse(USARTTimeout.Text, out uint timeout)) return;
            updateBlocked = true;
            // The timeout is parsed as an unsigned number and "Fix relay" is carried in bit 31.
            // Example: 500 with the box ticked gives 0x800001F4. Empty or non-numeric text writes
            // nothing.
            devClass.USARTTimeout = timeout | (FixRelay.IsChecked.GetValueOrDefault() ? 0x80000000 : 0);
            // The combined value is stored on devClass first, then the splitter group is written
            // with the write key.
            devClass.WriteParameters(ReadLevel.ReadSplitterCFG, null, WriteKey.Text);
            updateBlocked = false;
        }

        /// <summary>
        /// Same pattern as the socket reads, for the splitter configuration group.
        /// </summary>
        private async void ReadSplitterSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSplitterSettings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadSplitterCFG));
            ReadSplitterSettings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Sends relay status 0xFF on a worker thread, with the splitter read button disabled until
        /// it returns and polling paused.
        /// </summary>
        private async void ForceExternal_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSplitterSettings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.WriteRelayStatus(0xFF));
            ReadSplitterSettings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Counterpart of ForceExternal_Click that sends relay status 0x00.
        /// </summary>
        private async void ForceInternal_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSplitterSettings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.WriteRelayStatus(0x00));
            ReadSplitterSettings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Writes the SMS group with the write key, after the same empty-key prompt as the other
        /// writes.
        /// </summary>
        private void WriteSMSSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;

            if (string.IsNullOrEmpty(WriteKey.Text))
            {
                if (MessageBox.Show("Write key is empty! SMS structures cannot be written!\r\nContinue?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            }

            updateBlocked = true;
            devClass.WriteParameters(ReadLevel.ReadSMSParameters, null, WriteKey.Text);
            updateBlocked = false;

        }

        /// <summary>
        /// Same pattern as the socket reads, for the SMS group.
        /// </summary>
        private async void ReadSMSSettings_Click(object sender, RoutedEventArgs e)
        {
            if (demoMode) return;
            updateBlocked = true;
            ReadSMSSettings.IsEnabled = false;
            await Task.Factory.StartNew(() => devClass.ReadParameters(ReadLevel.ReadSMSParameters));
            ReadSMSSettings.IsEnabled = true;
            updateBlocked = false;
        }

        /// <summary>
        /// Preview filter for a comma-separated phone list. Typed text containing any character
        /// other than digits, ',' or '+' is rejected. Separately, all typed input is blocked once
        /// the text has 10 or more comma-separated parts or any part of 32 or more characters.
        /// Example: '+1,+2,+3,+4,+5,+6,+7,+8,+9,+10' has 10 parts, so even a digit is refused until
        /// something is deleted.
        /// </summary>
        private void PhoneLineValidation(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9\\,\\+]+");
            e.Handled = regex.IsMatch(e.Text);
            var textBox = (TextBox)sender;
            // The split uses the text before the typed character is inserted, so both limits apply
            // to what the box already holds.
            var phones = textBox.Text?.Split(',');
            if (phones?.Length >= 10) e.Handled = true;            
            if (phones?.Any(t => t.Length >= 32) == true) e.Handled = true;
        }
    }
}
