// Stand-in for the installer of the proxy scanner driver, a device driver not on this machine.
// It records the station record (the discovery reply's tab-separated fields) and the scanner it
// is given as this machine's share-scan device: two lines in share-scan-device.txt beside this
// assembly.
using System.IO;

namespace PSN_STI_INSTALLER
{
    public unsafe class CPSNStiProxy
    {
        /// <summary>Takes NUL-terminated ASCII strings; 1 when recorded, 0 without an address or a scanner.</summary>
        public int CurrentDeviceForShareScan(byte* station, byte* scanner)
        {
            string record = new string((sbyte*)station);
            string scannerName = new string((sbyte*)scanner);
            string[] fields = record.Split('\t');
            if (fields.Length < 2 || fields[1].Length == 0 || scannerName.Length == 0) return 0;
            File.WriteAllLines(Path.Combine(Path.GetDirectoryName(typeof(CPSNStiProxy).Assembly.Location), "share-scan-device.txt"),
                new string[] { record, scannerName });
            return 1;
        }
    }
}
