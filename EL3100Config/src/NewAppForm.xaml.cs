/*
 * Reads a user-chosen .xen application file and fills the dialog from the fixed header at its
 * start. The header holds single bytes at offsets 0–3, a 32-byte ASCII name at 4, 16-bit fields
 * from 36 to 44 and a 64-bit address at 46. The record size found there goes into the static
 * RecSize, which RecCountConverter uses to turn the archive-size slider value into a record count.
 */
using EL3100Config.Properties;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PeltaDor;

namespace EL3100Config
{
    public partial class NewAppForm : CustomDialog
    {
        /// <summary>
        /// This static is shared by every form and by RecCountConverter. It starts at 1, so before
        /// any file is loaded the converter divides by 1.
        /// </summary>
        public static int RecSize { get; set; } = 1;
        public NewAppForm()
        {
            InitializeComponent();
        }

        private void SelectAppFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "App Files|*.xen";
            if (dialog.ShowDialog() == true)
            {
                AppFilePath.Text = dialog.FileName;
                Byte[] buf = File.ReadAllBytes(dialog.FileName);
                byte Size = buf[0];
                byte BaudIndex = buf[1];
                byte Format = buf[2];
                byte Interface = buf[3];
                // The name field is padded with NUL characters, which are trimmed off.
                string Name = Encoding.ASCII.GetString(buf, 4, 32).Trim('\0');
                UInt16 RecordBlocks = buf.XFGetUInt16(36,false);
                UInt16 Period = buf.XFGetUInt16(38, false);
                UInt16 XmlFileSize = buf.XFGetUInt16(40, false);
                UInt16 arcrecord = buf.XFGetUInt16(42, false);
                UInt16 arcreccount = buf.XFGetUInt16(44, false);
                UInt64 NetAddress = buf.XFGetUInt64(46, false);
                // Each record is the block count plus 4; for example, 11 blocks give a 15-byte
                // record.
                RecSize = RecordBlocks + 4;
                BaudRate.SelectedIndex = BaudIndex;
                this.Interface.SelectedIndex = Interface;
                this.Format.SelectedIndex = Format;
                ArcFileName.Text = Name;
                // The archive must hold at least two records: 30 with a 15-byte record.
                ArcSize.Minimum = (RecordBlocks + 4) * 2;
                // Integer division rounds the maximum down to a whole number of records below
                // 280000. With 15-byte records, 280000/15 = 18666, and 18666 × 15 = 279990.
                ArcSize.Maximum = (280000 / (RecordBlocks + 4)) * (RecordBlocks + 4);
                ArcSize.TickFrequency = (RecordBlocks + 4);
                this.Period.Text = Period.ToString();
                // Only the lowest bit of arcrecord is used, so the MQTT index is always 0 or 1.
                MQTT.SelectedIndex = arcrecord & 0x1;
                this.NetAddress.Text = NetAddress.ToString();
            }
        }
    }
    /// <summary>
    /// A one-way converter from an archive size to a record count; ConvertBack returns null.
    /// </summary>
    public class RecCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d = (double)value;

            // The value must be a boxed double, or the cast throws. The count is the size over
            // RecSize, minus one. For example, 30 with RecSize 15 gives 2 − 1 = 1. The result is
            // not rounded.
            return d / NewAppForm.RecSize - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
