/*
 * Holds raw STI interface pointers and a WoW64 flag; the constructor nulls the pointers and
 * records the flag, and Dispose releases the interfaces and suppresses finalization.
 */
using System;

namespace LanveVo
{
    public partial class CStiClientHandler : IDisposable
    {
        private unsafe IStiDevice* m_pPSNSTIDevice;

        private unsafe IStillImageW* m_pSTIInterface;

        private int m_hResult;

        private int m_isWoW64;

        public unsafe CStiClientHandler()
        {
            m_pPSNSTIDevice = null;
            m_pSTIInterface = null;
            m_hResult = 0;
            m_isWoW64 = IsWow64();
        }

        public unsafe int FreeUnmanagedMemory(void* pMemory)
        {
            // Null pointers are skipped, and 0 is returned either way.
            if (pMemory != null)
            {
                NativeMethods.free(pMemory);
            }
            return 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A call with false releases nothing.
            if (disposing)
            {
                ReleaseStiInterfaces();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
