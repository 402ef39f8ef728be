using System;
using System.Runtime.InteropServices;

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
            m_pPSNSTIDevice = (IStiDevice*)0;
            m_pSTIInterface = (IStillImageW*)0;
            m_hResult = 0;
            m_isWoW64 = IsWow64();
        }

        /// <summary>
        /// Null is ignored; the result is always 0, so callers cannot tell whether anything was
        /// freed.
        /// </summary>
        public unsafe int FreeUnmanagedMemory(void* pMemory)
        {
            if (pMemory != null)
            {
                Module1.free(pMemory);
            }
            int result = 0;
            return result;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool s)
        {
            if (s)
            {
                ex();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run here, so the garbage collector skips finalizing this object.
            GC.SuppressFinalize(this);
        }
    }
}
