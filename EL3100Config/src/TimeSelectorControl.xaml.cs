/*
 * Keeps a 24-bit mask in 24 check boxes named tm00 to tm23, where bit N belongs to box tmNN. Mask
 * has no field of its own: reading it calls GetMask to collect the boxes, and setting it calls
 * Update to redraw them. MaskDescription turns the same mask into, and back from, a
 * comma-separated list of bit indices. The check boxes are the only state, so every reader sees
 * the current box state.
 */
using System.Windows.Controls;

namespace EL3100Config
{
    /// <summary>
    /// TimeSelectorControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimeSelectorControl : UserControl
    {

        /// <summary>
        /// Every get rebuilds the value from the boxes, and every set rewrites all 24 boxes, even
        /// ones whose bit is unchanged.
        /// </summary>
        public uint Mask
        {
            get => GetMask();
            set => Update(value);
        }

        public string MaskDescription
        {
            // Reading Mask inside the loop calls GetMask again on each of the 24 passes. With
            // boxes 0, 3 and 23 checked, this returns "0,3,23"; with none checked it returns an
            // empty string.
            get { 
                string ret = ""; 
                for(int i = 0; i < 24; i++)
                {
                    if(  (Mask>>i &1u) != 0 ) ret += i.ToString()+",";
                }
                ret = ret.TrimEnd(',');    
                return ret;
            }
            set {
                // Any text containing this phrase returns early, so the boxes stay as they were.
                if(value.Contains("Always online")) return;
                // RemoveEmptyEntries lets "1,,2" or a trailing comma parse cleanly. An empty
                // string gives mask 0, which clears every box.
                var array = value.Split(new []{','},System.StringSplitOptions.RemoveEmptyEntries);
                uint mask = 0u;
                foreach (var s in array)
                {
                    // Each index adds its bit, so "0,3" gives 1 + 8 = 9. int.Parse throws on text
                    // that is not a number, and the mask is then left unchanged.
                    mask += 1u << int.Parse(s);
                }
                // Assigning through Mask calls Update, so the boxes end up showing the parsed set.
                Mask = mask;
            }
        }

        public TimeSelectorControl()
        {
            InitializeComponent();

        }

        /// <summary>
        /// ORs in 2 to the power N for each checked tmNN. A box whose IsChecked is null
        /// (indeterminate) counts as unchecked. For example, tm01 and tm04 checked give 2 | 16 =
        /// 18.
        /// </summary>
        public uint GetMask()
        {
            uint r = 0;
            if (tm00.IsChecked == true)
            {
                r |= 1;
            }
            if (tm01.IsChecked == true)
            {
                r |= 2;
            }
            if (tm02.IsChecked == true)
            {
                r |= 4;
            }
            if (tm03.IsChecked == true)
            {
                r |= 8;
            }
            if (tm04.IsChecked == true)
            {
                r |= 16;
            }
            if (tm05.IsChecked == true)
            {
                r |= 32;
            }
            if (tm06.IsChecked == true)
            {
                r |= 64;
            }
            if (tm07.IsChecked == true)
            {
                r |= 128;
            }
            if (tm08.IsChecked == true)
            {
                r |= 256;
            }
            if (tm09.IsChecked == true)
            {
                r |= 512;
            }
            if (tm10.IsChecked == true)
            {
                r |= 1024;
            }
            if (tm11.IsChecked == true)
            {
                r |= 2048;
            }
            if (tm12.IsChecked == true)
            {
                r |= 4096;
            }
            if (tm13.IsChecked == true)
            {
                r |= 8192;
            }
            if (tm14.IsChecked == true)
            {
                r |= 16384;
            }
            if (tm15.IsChecked == true)
            {
                r |= 32768;
            }
            if (tm16.IsChecked == true)
            {
                r |= 65536;
            }
            if (tm17.IsChecked == true)
            {
                r |= 131072;
            }
            if (tm18.IsChecked == true)
            {
                r |= 262144;
            }
            if (tm19.IsChecked == true)
            {
                r |= 524288;
            }
            if (tm20.IsChecked == true)
            {
                r |= 1048576;
            }
            if (tm21.IsChecked == true)
            {
                r |= 2097152;
            }
            if (tm22.IsChecked == true)
            {
                r |= 4194304;
            }
            if (tm23.IsChecked == true)
            {
                r |= 8388608;
            }
            // Only bits 0 to 23 can be set, so the result is at most 0xFFFFFF.
            return r;

        }
        /// <summary>
        /// Applies the low 24 bits to the boxes, with bit NN checking or clearing box tmNN. Bits
        /// above 23 are ignored.
        /// </summary>
        public void Update(uint mask)
        {
            // Each box is given a plain true or false, so a box that was indeterminate becomes
            // definitely checked or cleared.
            tm00.IsChecked = (mask & 0x1) != 0;
            tm01.IsChecked = (mask & 0x2) != 0;
            tm02.IsChecked = (mask & 0x4) != 0;
            tm03.IsChecked = (mask & 0x8) != 0;
            tm04.IsChecked = (mask & 0x10) != 0;
            tm05.IsChecked = (mask & 0x20) != 0;
            tm06.IsChecked = (mask & 0x40) != 0;
            tm07.IsChecked = (mask & 0x80) != 0;

            tm08.IsChecked = (mask & 0x100) != 0;
            tm09.IsChecked = (mask & 0x200) != 0;
            tm10.IsChecked = (mask & 0x400) != 0;
            tm11.IsChecked = (mask & 0x800) != 0;
            tm12.IsChecked = (mask & 0x1000) != 0;
            tm13.IsChecked = (mask & 0x2000) != 0;
            tm14.IsChecked = (mask & 0x4000) != 0;
            tm15.IsChecked = (mask & 0x8000) != 0;

            tm16.IsChecked = (mask & 0x10000) != 0;
            tm17.IsChecked = (mask & 0x20000) != 0;
            tm18.IsChecked = (mask & 0x40000) != 0;
            tm19.IsChecked = (mask & 0x80000) != 0;
            tm20.IsChecked = (mask & 0x100000) != 0;
            tm21.IsChecked = (mask & 0x200000) != 0;
            tm22.IsChecked = (mask & 0x400000) != 0;
            tm23.IsChecked = (mask & 0x800000) != 0;
        }
    }
}
