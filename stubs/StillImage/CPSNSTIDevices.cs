// Stand-in for the scanner enumeration library, which is not on this machine: it lists the
// scanners of the Still Image stand-in (sti-scanners.txt), names separated by tabs.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PNIMGXFERDLLINTF
{
    public unsafe class CPSNSTIDevices
    {
        /// <summary>0 on success; the list stays in memory the caller does not free.</summary>
        public uint EnumPSNSTIDevices(byte** buffer, uint* length)
        {
            byte[] names = Encoding.ASCII.GetBytes(string.Join("\t", NativeMethods.Scanners()));
            *buffer = (byte*)NativeMethods.malloc((uint)names.Length);
            Marshal.Copy(names, 0, (IntPtr)(*buffer), names.Length);
            *length = (uint)names.Length;
            return 0;
        }
    }
}
