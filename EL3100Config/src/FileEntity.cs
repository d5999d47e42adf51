/*
 * Plain record pairing a file name with its UInt32 size.
 */
using System;

namespace EL3100Config
{
    public class FileEntity
    {
        public String Name { get; set; }
        public UInt32 Size { get; set; }
    }
}
