/*
 * Tests SDO transfers through board 1. These include short and long reads and writes, partial
 * reads at an offset, and the abort and timeout codes. Board 2 acts as SDO server for node 4,
 * first through read and write callbacks and then by polling its request queue from another thread
 * while board 1 waits for a reply.
 */
namespace CPM100_Net.Tests
{
    public class SdoTests : Bench
    {
        [Fact]
        public void SDOTransferWithANode()
        {
            Byte[] TData = Enumerable.Range(1, 20).Select(i => (Byte)i).ToArray(), RData = new Byte[20];
            UInt32 RDLen;
            Start();
            // Four bytes fit in a CANopen expedited transfer, while the 20-byte write below needs
            // a segmented one.
            Ok(Write(2, 0x2000, 1, 1, 2, 3, 4));
            Assert.Equal(new Byte[] { 1, 2, 3, 4 }, Read(2, 0x2000, 1));
            Ok(Write(2, 0x2001, 0, TData));
            Assert.Equal(TData, Read(2, 0x2001, 0));
            // Reads 6 bytes from offset 5, which are the values 6 to 11.
            Ok(CPM100_SDOReadFile(1, 2, 0x2001, 0, 5, 6, out RDLen, RData));
            Assert.Equal(TData[5..11], RData[..(int)RDLen]);
            // Asking for 6 bytes from offset 17 returns only the 3 that remain, which are 18 to
            // 20.
            Ok(CPM100_SDOReadFile(1, 2, 0x2001, 0, 17, 6, out RDLen, RData));
            Assert.Equal(TData[17..], RData[..(int)RDLen]);
            Ok(CPM100_SDOAbortTransmit(1, 2, 0x2001, 0, 0x08000000, 1));
        }

        [Fact]
        public void SDOFailsOnMissingObjectsAndSilentNodes()
        {
            Byte[] RData = new Byte[8];
            UInt32 RDLen;
            Start();
            Assert.Equal(_25_CPM_Abort, CPM100_SDOReadData(1, 2, 0x2FFF, 0, out RDLen, RData, 1));
            // The abort code is returned little-endian in the first four bytes. 0x06020000 is the
            // CANopen code for an object that does not exist.
            Assert.Equal(0x06020000u, BitConverter.ToUInt32(RData, 0));
            Assert.Equal(_35_CPM_Timeout, Write(9, 0x2000, 1, 1));
            // A stopped node does not answer SDO requests, so the read times out.
            Ok(CPM100_NMTChangeState(1, 2, 2, 1));
            Assert.Equal(_35_CPM_Timeout, CPM100_SDOReadData(1, 2, 0x1005, 0, out RDLen, RData, 1));
        }

        [Fact]
        public void CardAsSDOServer()
        {
            Byte BoardNo = 0, SubIndex = 0, WLen = 0, ResType = 0;
            UInt16 Index = 0;
            Byte[] WData = new Byte[8];
            ReadSDOISR My_ReadSDOISR = () =>
            {
                Ok(CPM100_GetMasterReadSDOEvent(out BoardNo, out Index, out SubIndex));
                // Result type 0 answers the read with the two bytes 0xCD, 0xAB.
                Ok(CPM100_ResponseMasterSDO(BoardNo, 0, Index, SubIndex, 2, new Byte[] { 0xCD, 0xAB }));
            };
            WriteSDOISR My_WriteSDOISR = () =>
            {
                Ok(CPM100_GetMasterWriteSDOEvent(out BoardNo, out Index, out SubIndex, out WLen, WData));
                // The write callback answers with whatever ResType holds when it runs. Setting it
                // to 1 below turns the reply into an abort.
                Ok(CPM100_ResponseMasterSDO(BoardNo, ResType, Index, SubIndex, 0, null));
            };
            Start();
            Ok(CPM100_InstallReadSDOISR(2, My_ReadSDOISR));
            Ok(CPM100_InstallWriteSDOISR(2, My_WriteSDOISR));
            Assert.Equal(new Byte[] { 0xCD, 0xAB }, Read(4, 0x2100, 1));
            Assert.Equal((2, 0x2100, 1), (BoardNo, Index, SubIndex));
            Ok(Write(4, 0x2101, 2, 5, 6, 7));
            Assert.Equal((2, 0x2101, 2, 3), (BoardNo, Index, SubIndex, WLen));
            Assert.Equal(new Byte[] { 5, 6, 7 }, WData[..3]);
            ResType = 1;
            Assert.Equal(_25_CPM_Abort, Write(4, 0x2101, 2, 5));
            Ok(CPM100_RemoveReadSDOISR(2));
            Ok(CPM100_RemoveWriteSDOISR(2));
            GC.KeepAlive(My_ReadSDOISR);
            GC.KeepAlive(My_WriteSDOISR);
            // With no callback installed, the read runs on another task while this thread polls
            // board 2's queue. The poll makes up to 500 tries of 10 ms each, which matches the
            // 5000 timeout.
            CPM100_SetFunctionTimeout(1, 5000);
            Task<Byte[]> reader = Task.Run(() => Read(4, 0x2100, 1));
            for (int i = 0; i < 500 && CPM100_GetMasterReadSDOEvent(out BoardNo, out Index, out SubIndex) != _00_CPM_NoError; i++)
            {
                Thread.Sleep(10);
            }
            // The manual reply sends the single byte 9, which the waiting read returns.
            Ok(CPM100_ResponseMasterSDO(2, 0, 0x2100, 1, 1, new Byte[] { 9 }));
            Assert.Equal(new Byte[] { 9 }, reader.Result);
            CPM100_SetFunctionTimeout(1, 50);
            // Under the 50 timeout, a write that nobody answers times out, and afterwards no
            // request is left to answer.
            Assert.Equal(_35_CPM_Timeout, Write(4, 0x2100, 1, 1));
            Assert.Equal(_15_CPM_DataEmpty, CPM100_ResponseMasterSDO(2, 0, 0x2100, 1, 0, null));
        }
    }
}
