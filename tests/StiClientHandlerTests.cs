/*
 * Checks the managed STI client wrapper through raw pointers, which is why the class is unsafe.
 * One test initialises a listed scanner, locks it, and sends an escape call whose answer must echo
 * the sent bytes before the buffer is freed and the device unlocked. The other initialises an
 * unknown scanner and reads the error text into a fixed 20-byte buffer.
 */
using System.Text;
using LanveVo;
using Xunit;

namespace Tests
{
    public unsafe class StiClientHandlerTests
    {
        public StiClientHandlerTests()
        {
            Scanners.Install();
        }

        [Fact]
        public void ListedScannerInitialisesLocksEscapesAndUnlocks()
        {
            using (CStiClientHandler handler = new CStiClientHandler())
            {
                Assert.Equal(0, handler.InitializeSTIClient(Scanners.First));
                Assert.Equal(0, handler.LockDevice());

                byte[] sent = Encoding.ASCII.GetBytes("scan page 1");
                // The handler fills answer with a buffer it allocates and answerLen with its size.
                // FreeUnmanagedMemory must release that buffer afterwards.
                byte* answer = null;
                uint answerLen = 0;
                fixed (byte* pSent = sent)
                {
                    Assert.Equal(0, handler.MakeSTIEscapeCall(pSent, (uint)sent.Length, &answer, &answerLen));
                }
                Assert.Equal((uint)sent.Length, answerLen);
                for (int i = 0; i < sent.Length; i++)
                {
                    Assert.Equal(sent[i], answer[i]);
                }
                Assert.Equal(0, handler.FreeUnmanagedMemory(answer));
                Assert.Equal(0, handler.UnlockDevice());
            }
        }

        [Fact]
        public void UnknownScannerFailsAndWritesAnErrorText()
        {
            using (CStiClientHandler handler = new CStiClientHandler())
            {
                Assert.NotEqual(0, handler.InitializeSTIClient("No Such Scanner"));
                byte[] text = new byte[20];
                uint len = 0;
                fixed (byte* pText = text)
                {
                    handler.GetErrorStream(pText, &len);
                }
                // len must stay within the 20-byte buffer and be nonzero before the text is
                // decoded.
                Assert.InRange(len, 1u, 20u);
                Assert.StartsWith("STI error", Encoding.ASCII.GetString(text, 0, (int)len));
            }
        }
    }
}
