/*
 * Plain data record of settable properties for one application entry: number, app and archive file
 * names with their sizes, record size, interface, speed and format codes, and a period.
 */
using System;

namespace EL3100Config
{
    public class AppEntity
    {
        public Int32 AppNumber { get; set; } 
        public String AppFileName { get; set; }
        public UInt32 AppFileSize { get; set; }
        public String ArcFileName { get; set; }
        public UInt32 ArcFileSize { get; set; }
        public UInt16 RecSize { get; set; }
        public byte InterfaceCode { get; set; }
        public byte SpeedCode { get; set; }
        public byte FormatCode { get; set; }
        public UInt16 Period { get; set; }

    }
}
