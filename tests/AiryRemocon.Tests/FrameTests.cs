/*
 * Exercises the frame and byte helpers: an EnlFrame built for sending is serialised with GetData
 * and parsed back, malformed datagrams must leave Esv at zero, and BitConv reads signed big-endian
 * values and NUL-terminated ASCII.
 */
using AiryRemocon.Models;
using Xunit;

namespace AiryRemocon.Tests
{
    public class FrameTests
    {
        [Fact]
        public void FrameBytesParseBack()
        {
            var sent = new EnlFrame("10.0.36.2", 0x013001, Enl.ESV_SetC);
            sent.Epc.Add(new EnlEpc(0xF0, new byte[] { 0x30, 0x31 }));
            sent.Epc.Add(new EnlEpc(0x80));
            var got = new EnlFrame("10.0.36.2", sent.GetData());
            // The parsed frame has 0x05FF01 as its source object, the ECHONET Lite controller
            // class, and keeps the TID, destination, ESV and both properties that were sent.
            Assert.Equal((sent.Tid, 0x05FF01u, 0x013001u, Enl.ESV_SetC, 2), (got.Tid, got.Seoj, got.Deoj, got.Esv, got.Opc));
            Assert.Equal(new byte[] { 0x30, 0x31 }, got.Epc[0].Edt);
            // An EPC added without data goes out with PDC 0.
            Assert.Equal((0x80, 0), (got.Epc[1].Epc, got.Epc[1].Pdc));
        }

        [Theory]
        [InlineData(new byte[] { 0x10, 0x81, 0, 1, 0x01, 0x30, 0x01 })]                                           // short
        [InlineData(new byte[] { 0x10, 0x82, 0, 1, 0x01, 0x30, 0x01, 0x05, 0xFF, 0x01, 0x72, 0 })]                // wrong header
        [InlineData(new byte[] { 0x10, 0x81, 0, 1, 0x01, 0x30, 0x01, 0x05, 0xFF, 0x01, 0x72, 1, 0x80 })]          // cut after EPC
        [InlineData(new byte[] { 0x10, 0x81, 0, 1, 0x01, 0x30, 0x01, 0x05, 0xFF, 0x01, 0x72, 1, 0x80, 2, 0x30 })] // EDT short
        public void BrokenDatagramLeavesEsvZero(byte[] datagram)
        {
            Assert.Equal(0, new EnlFrame("10.0.36.2", datagram).Esv);
        }

        [Fact]
        public void SignedReadsAndNulPaddedAscii()
        {
            // 200 as a signed byte is 200 - 256 = -56, and 0xFFFE as signed 16-bit is -2.
            Assert.Equal((-56, 127), (BitConv.ReadS8(new byte[] { 200 }), BitConv.ReadS8(new byte[] { 127 })));
            Assert.Equal(-2, BitConv.ReadS16(new byte[] { 0xFF, 0xFE }));
            Assert.Equal(-1, BitConv.ReadS32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }));
            Assert.Equal("YC-4043SX", BitConv.ReadAscii(new byte[] { (byte)'Y', (byte)'C', (byte)'-', (byte)'4', (byte)'0', (byte)'4', (byte)'3', (byte)'S', (byte)'X', 0, 0, 0 }));
            Assert.Equal("", BitConv.ReadAscii(new byte[12]));
            Assert.Equal("YC", BitConv.ReadAscii(new byte[] { (byte)'Y', (byte)'C', (byte)'-', (byte)'4' }, 0, 2));
        }
    }
}
