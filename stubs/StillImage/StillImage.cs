// Stand-in for the Windows Still Image (STI) system, its scanners and the C runtime's heap,
// which are not on this machine. Its scanners are the names in sti-scanners.txt beside this
// assembly, one a line. Escape on a scanner is a loopback: it answers with the bytes it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Release in this stub frees the object at once and gives 0, whatever refs holds. COM's Release
/// instead lowers the count, frees only at zero and returns the new count.
/// </summary>
public static unsafe class NativeMethods
{
    internal const int S_OK = 0;
    internal const int STIERR_INVALID_DEVICE_NAME = unchecked((int)0x8007007B);
    internal const int STIERR_DEVICE_LOCKED = unchecked((int)0x80070021);

    public static void* malloc(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    public static void free(void* memory)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    public static int StiCreateInstanceW(IntPtr hinst, uint version, IStillImageW** ppSti, void* punkOuter)
    {
        *ppSti = (IStillImageW*)malloc((uint)sizeof(IStillImageW));
        (*ppSti)->refs = 1;
        return S_OK;
    }

    /// <summary>The scanners this stand-in reaches, as listed in sti-scanners.txt.</summary>
    public static string[] Scanners()
    {
        string file = Path.Combine(Path.GetDirectoryName(typeof(NativeMethods).Assembly.Location), "sti-scanners.txt");
        if (!File.Exists(file)) return new string[0];
        return Array.FindAll(File.ReadAllLines(file), name => name.Trim().Length > 0);
    }
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct IStillImageW
{
    internal int refs;

    public int CreateDevice(string deviceName, uint mode, IStiDevice** ppDevice, void* punkOuter)
    {
        *ppDevice = null;
        if (deviceName == null || Array.IndexOf(NativeMethods.Scanners(), deviceName) < 0)
            return NativeMethods.STIERR_INVALID_DEVICE_NAME;
        *ppDevice = (IStiDevice*)NativeMethods.malloc((uint)sizeof(IStiDevice));
        (*ppDevice)->handle = IStiDevice.Open(deviceName);
        return NativeMethods.S_OK;
    }

    public uint Release()
    {
        fixed (IStillImageW* self = &this)
        {
            NativeMethods.free(self);
        }
        return 0;
    }
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct IStiDevice
{
    private static readonly object sync = new object();
    private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
    private static readonly Dictionary<string, int> lockHolders = new Dictionary<string, int>();
    private static int lastHandle;

    internal int handle;

    internal static int Open(string deviceName)
    {
        lock (sync)
        {
            names[++lastHandle] = deviceName;
            return lastHandle;
        }
    }

    /// <summary>
    /// The timeout is ignored in this stub, so a lock held by another handle fails at once. STI's
    /// LockDevice instead may wait that many milliseconds for the lock.
    /// </summary>
    public int LockDevice(uint timeout)
    {
        lock (sync)
        {
            int holder;
            string name = names[handle];
            if (lockHolders.TryGetValue(name, out holder) && holder != handle)
                return NativeMethods.STIERR_DEVICE_LOCKED;
            lockHolders[name] = handle;
            return NativeMethods.S_OK;
        }
    }

    public int UnLockDevice()
    {
        lock (sync)
        {
            int holder;
            string name = names[handle];
            if (lockHolders.TryGetValue(name, out holder) && holder == handle)
                lockHolders.Remove(name);
            return NativeMethods.S_OK;
        }
    }

    public int Escape(uint escapeFunction, void* inData, uint inSize, void* outData, uint outSize, uint* actualOut)
    {
        uint count = Math.Min(inSize, outSize);
        Buffer.MemoryCopy(inData, outData, outSize, count);
        *actualOut = count;
        return NativeMethods.S_OK;
    }

    public uint Release()
    {
        UnLockDevice();
        lock (sync)
        {
            names.Remove(handle);
        }
        fixed (IStiDevice* self = &this)
        {
            NativeMethods.free(self);
        }
        return 0;
    }
}
