/*
 * Holds two raw COM pointers as shared state. m_pSTIInterface is created once and reused.
 * m_pPSNSTIDevice is replaced each time InitializeSTIClient opens a device by name. LockDevice,
 * UnlockDevice and MakeSTIEscapeCall all check the device pointer first and return E_HANDLE when
 * none is open. ReleaseStiInterfaces undoes both pointers, device first.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LanveVo
{
    /// <summary>
    /// The Still Image calls: one device, opened by name through IStillImageW and driven through
    /// IStiDevice. Every call keeps its HRESULT in m_hResult, which GetErrorStream reports.
    /// </summary>
    public partial class CStiClientHandler
    {
        public enum iStiErrors
        {
            mePSNERR_STI_DEVICE_LOCKED = unchecked((int)0x80070021)
        }

        private const uint STI_VERSION = 2;
        private const uint STI_DEVICE_CREATE_BOTH = 3;
        private const uint STI_LOCK_TIMEOUT = 1000;
        /// <summary>
        /// Smallest answer buffer MakeSTIEscapeCall hands to Escape, 65536 bytes.
        /// </summary>
        private const uint ESCAPE_OUT_MIN = 0x10000;
        /// <summary>
        /// "STI error 0x" is 12 characters and X8 always gives 8 hex digits, so the full text is
        /// exactly this 20-byte cap.
        /// </summary>
        private const uint ERROR_STREAM_LEN = 20;
        /// <summary>
        /// Returned, and kept in m_hResult, by every device call made while no device is open.
        /// </summary>
        private const int E_HANDLE = unchecked((int)0x80070006);

        /// <summary>
        /// Gives 1 only for a 32-bit process on a 64-bit OS, otherwise 0.
        /// </summary>
        private static int IsWow64()
        {
            return (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess) ? 1 : 0;
        }

        public unsafe int InitializeSTIClient(string device)
        {
            // Creation runs only while no STI instance exists. On failure the pointer stays null,
            // so the next call tries again.
            if (m_pSTIInterface == null)
            {
                IStillImageW* pSti = null;
                m_hResult = NativeMethods.StiCreateInstanceW(IntPtr.Zero, STI_VERSION, &pSti, null);
                if (m_hResult < 0) return m_hResult;
                m_pSTIInterface = pSti;
            }
            // The previous device is released and cleared first. A failed CreateDevice then leaves
            // no device open, and later calls get E_HANDLE instead of using the old one.
            if (m_pPSNSTIDevice != null)
            {
                m_pPSNSTIDevice->Release();
                m_pPSNSTIDevice = null;
            }
            IStiDevice* pDevice = null;
            m_hResult = m_pSTIInterface->CreateDevice(device, STI_DEVICE_CREATE_BOTH, &pDevice, null);
            if (m_hResult >= 0) m_pPSNSTIDevice = pDevice;
            return m_hResult;
        }

        public unsafe int LockDevice()
        {
            m_hResult = (m_pPSNSTIDevice == null) ? E_HANDLE : m_pPSNSTIDevice->LockDevice(STI_LOCK_TIMEOUT);
            return m_hResult;
        }

        public unsafe int UnlockDevice()
        {
            m_hResult = (m_pPSNSTIDevice == null) ? E_HANDLE : m_pPSNSTIDevice->UnLockDevice();
            return m_hResult;
        }

        /// <summary>
        /// Sends inBuf to the device and hands back its answer in memory the caller frees with
        /// FreeUnmanagedMemory.
        /// </summary>
        public unsafe int MakeSTIEscapeCall(byte* inBuf, uint inLen, byte** outBuf, uint* outLen)
        {
            *outBuf = null;
            *outLen = 0;
            // The outputs are already null and 0 here, so the caller has nothing to free.
            if (m_pPSNSTIDevice == null) return m_hResult = E_HANDLE;
            // The buffer is the larger of the input length and the minimum: inLen 100 gives 65536,
            // inLen 70000 gives 70000.
            uint outSize = Math.Max(inLen, ESCAPE_OUT_MIN);
            byte* answer = (byte*)NativeMethods.malloc(outSize);
            m_hResult = m_pPSNSTIDevice->Escape(0, inBuf, inLen, answer, outSize, outLen);
            // On failure the buffer is freed and outBuf stays null. Only on success does the
            // caller own it.
            if (m_hResult < 0)
            {
                NativeMethods.free(answer);
                *outLen = 0;
                return m_hResult;
            }
            *outBuf = answer;
            return m_hResult;
        }

        /// <summary>Writes the last result as text, at most 20 bytes, and its length.</summary>
        public unsafe void GetErrorStream(byte* buf, uint* len)
        {
            // The text is built from m_hResult; for example, E_HANDLE yields "STI error
            // 0x80070006", 20 bytes.
            byte[] text = Encoding.ASCII.GetBytes("STI error 0x" + m_hResult.ToString("X8"));
            uint count = Math.Min((uint)text.Length, ERROR_STREAM_LEN);
            // buf must hold at least 20 bytes. No terminator is written, so the caller relies on
            // *len.
            Marshal.Copy(text, 0, (IntPtr)buf, (int)count);
            *len = count;
        }

        /// <summary>
        /// Clearing each pointer after Release makes a second call do nothing.
        /// </summary>
        private unsafe void ReleaseStiInterfaces()
        {
            if (m_pPSNSTIDevice != null)
            {
                m_pPSNSTIDevice->Release();
                m_pPSNSTIDevice = null;
            }
            if (m_pSTIInterface != null)
            {
                m_pSTIInterface->Release();
                m_pSTIInterface = null;
            }
        }
    }
}
