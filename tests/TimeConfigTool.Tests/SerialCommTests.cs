/*
 * Checks SerialComm.CalcBCC: an empty input gives 3, bytes are XOR-ed onto it, and a payload
 * followed by its own BCC gives 0.
 */
using Xunit;

namespace TimeConfigTool.Tests
{
    public class SerialCommTests
    {
        [Fact]
        public void CalcBCC_XorsPayloadOverSeed3_AndPayloadWithItsBccGivesZero()
        {
            var comm = new SerialComm();
            byte[] payload = { 0x94, 0x10, 0x01, 0x02 };

            Assert.Equal(3, comm.CalcBCC(new byte[0]));
            // 3 XOR 0x10 is 0x13, and XOR 0x01 gives 0x12.
            Assert.Equal(0x12, comm.CalcBCC(new byte[] { 0x10, 0x01 }));

            byte bcc = comm.CalcBCC(payload);
            // Here bcc is 3 ^ 0x94 ^ 0x10 ^ 0x01 ^ 0x02 = 0x84; XOR-ing it in again cancels every
            // term, leaving 0.
            Assert.Equal(0, comm.CalcBCC(new byte[] { 0x94, 0x10, 0x01, 0x02, bcc }));
        }
    }
}
