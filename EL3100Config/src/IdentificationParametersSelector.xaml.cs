/*
 * Lets the user pick which identification fields to request and encodes the choice as a fixed
 * 16-byte array. Any codes in SelectedMask are marked on the matching entries when the dialog
 * loads, and only then is the list bound to the UI, so SelectedMask must be set before loading.
 * GetParameters writes the codes of the selected entries, in list order, at the front of an array
 * padded with 0xff.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EL3100Config
{
    public class Parameter
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public byte Value { get; set; }
    }
    public partial class IdentificationParametersSelector : CustomDialog
    {
        public List<Parameter> Parameters { get; set; } =
            new List<Parameter> {
                new Parameter { Name ="Firmware version", Value = (byte)RHR_TYPE.RHR_FW},
                new Parameter { Name ="IMEI", Value = (byte)RHR_TYPE.RHR_IMEI},
                new Parameter { Name ="Mobile operator", Value = (byte)RHR_TYPE.RHR_OPName},
                new Parameter { Name ="Signal strength", Value = (byte)RHR_TYPE.RHR_SignalLevel},
                new Parameter { Name ="ICCID", Value = (byte)RHR_TYPE.RHR_ICCID},
                new Parameter { Name ="Custom ID", Value = (byte)RHR_TYPE.RHR_IdentificationString}
            };
        
        public IdentificationParametersSelector()
        {
            InitializeComponent();
        }
        public byte[] SelectedMask { get; set; }
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public byte[] GetParameters()
        {
            // The 16 slots start as 0xff and the selected codes overwrite them from index 0. For
            // example, picking IMEI and ICCID gives those two codes followed by fourteen 0xff
            // bytes.
            byte[] result = new byte[] {0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            byte[] b = Parameters.Where(p => p.IsSelected).Select(p => p.Value).ToArray();
            b.CopyTo(result, 0);
            return result;
        }

        private void CustomDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (SelectedMask != null)
            {
                foreach (byte itm in SelectedMask)
                {
                    // Codes that match no entry, such as 0xff padding, are skipped. If several
                    // entries share a code, only the first one is marked.
                    if (Parameters.Any(a => a.Value == itm))
                    {
                        Parameters.First(a => a.Value == itm).IsSelected = true;
                    }
                }
            }
            // Parameter raises no change notifications, so the selection is set before the list is
            // bound, letting the checkboxes show it from the start.
            SelectedParametersList.ItemsSource = Parameters;
        }
    }
}
