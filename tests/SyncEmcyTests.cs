/*
 * Tests SYNC, SYNC-group and emergency handling on board 1. Transmit PDOs that respond to SYNC are
 * refreshed when SYNC messages are sent. SYNC groups write stored per-cycle data to receive PDOs
 * and report completion or failure. A receive PDO that gets too few bytes makes node 2 send an
 * emergency message, which is read back with or without a callback.
 */
namespace CPM100_Net.Tests
{
    public class SyncEmcyTests : Bench
    {
        [Fact]
        public void SYNCRefreshesSynchronousTxPDOs()
        {
            Byte IsNew, DLen;
            Byte[] Data = new Byte[8];
            UInt16 Cobid;
            UInt16[] Cobids = new UInt16[8], Timer = new UInt16[8];
            UInt32[] Times = new UInt32[8];
            Start();
            // Node 3 is moved to SYNC COB-ID 0x81, so it ignores SYNC messages sent on 0x80.
            Ok(CPM100_ChangeSYNCID(1, 3, 0x81, 1));
            Ok(CPM100_GetSYNCID(1, 3, out Cobid, 1));
            Assert.Equal(0x81, Cobid);
            foreach (Byte Node in new Byte[] { 2, 3 })
            {
                Ok(Write(Node, 0x2000, 1, Node, 0x10));
                // Each node holds the bytes (node id, 0x10) in 0x2000 sub 1 and sends them on
                // TxPDO 0x180 plus its id, with transmit type 1.
                Ok(Map(Node, (UInt16)(0x180 + Node), 1, 1, 0x20000110));
            }
            // The call sends SYNC on 0x80 with timer 10 and count 5, as GetCyclicSYNCInfo shows
            // below. Node 2 answers with 0x02, 0x10, while node 3 on 0x81 sends nothing.
            Ok(CPM100_SendSYNCMsg(1, 0x80, 10, 5, 1));
            Ok(CPM100_GetPDOLastData(1, 0x182, out IsNew, out DLen, Data, 1));
            Assert.Equal((1, 2, 0x10), (IsNew, Data[0], Data[1]));
            Assert.Equal(_15_CPM_DataEmpty, CPM100_GetPDOLastData(1, 0x183, out IsNew, out DLen, Data, 1));
            Ok(Write(2, 0x2000, 1, 0x22, 0x20));
            // Under type 255, SYNC no longer triggers the PDO, so the last data stays 0x02 and is
            // not new.
            Ok(CPM100_PDOTxType(1, 0x182, 255, 1));
            Ok(CPM100_SendSYNCMsg(1, 0x80, 10, 5, 1));
            Ok(CPM100_GetPDOLastData(1, 0x182, out IsNew, out DLen, Data, 1));
            Assert.Equal((0, 2), (IsNew, Data[0]));
            Ok(CPM100_GetCyclicSYNCInfo(1, Cobids, Timer, Times, 1));
            Assert.Equal((0x80, 10, 5u), (Cobids[0], Timer[0], Times[0]));
            for (UInt16 i = 1; i < 8; i++)
            {
                Ok(CPM100_SendSYNCMsg(1, (UInt16)(0x80 + i), 10, 1, 1));
            }
            // With 0x80 still listed, the seven added COB-IDs fill the list, so 0x90 is refused.
            Assert.Equal(_34_CPM_CycFullErr, CPM100_SendSYNCMsg(1, 0x90, 10, 1, 1));
        }

        [Fact]
        public void SyncGroupWritesEachCycle()
        {
            Byte BoardNo, State;
            int calls = 0;
            SYNCISR My_SYNCISR = () => calls++;
            Start();
            Ok(CPM100_InstallSYNCGroupISR(1, My_SYNCISR));
            Ok(Map(2, 0x202, 0, 1, 0x20010108));
            Ok(Map(3, 0x203, 0, 1, 0x20010108));
            // Cycle 0 holds 0xA1 and cycle 1 holds 0xA2 for COB-ID 0x202, each with one 8-byte
            // buffer.
            Ok(CPM100_SyncGroupCycUpdata(1, 1, 0, new UInt16[] { 0x202 }, new Byte[] { 0xA1, 0, 0, 0, 0, 0, 0, 0 }, 1));
            Ok(CPM100_SyncGroupCycUpdata(1, 1, 1, new UInt16[] { 0x202 }, new Byte[] { 0xA2, 0, 0, 0, 0, 0, 0, 0 }, 1));
            Ok(CPM100_SetSYNC_List(1, 3, 0x81, 1));
            // Once board 1 lists node 3 on SYNC 0x81, a cycle using node 3's PDO 0x203 is refused
            // for a different SYNC ID.
            Assert.Equal(_37_CPM_SyncIdDifferent, CPM100_SyncGroupCycUpdata(1, 1, 2, new UInt16[] { 0x203 }, new Byte[8], 1));
            foreach (var (TotalCycle, value) in new (UInt32, Byte)[] { (1, 0xA1), (2, 0xA2) })
            {
                Ok(CPM100_SyncGroupCycSend(1, TotalCycle, 10, 1));
                // After one cycle node 2 holds 0xA1, and after two cycles it holds 0xA2.
                Assert.Equal(new[] { value }, Read(2, 0x2001, 1));
                Ok(CPM100_GetSYNCGroupStopState(out BoardNo, out State));
                Assert.Equal((1, CPM_SYNC_GROUP_COMPLETE), (BoardNo, State));
            }
            Ok(CPM100_NMTChangeState(1, 2, 2, 1));
            Ok(CPM100_SyncGroupCycSend(1, 2, 10, 1));
            Ok(CPM100_GetSYNCGroupStopState(out BoardNo, out State));
            // Node 2 is stopped, so the third send fails. The callback count of 3 shows one call
            // for each send.
            Assert.Equal((3, CPM_SYNC_GROUP_FAIL), (calls, State));
            Ok(CPM100_RemoveSYNCGroupISR(1));
            Ok(CPM100_SyncGroupClear(1, 1));
            // Once the group is cleared, nothing is left to send.
            Assert.Equal(_15_CPM_DataEmpty, CPM100_SyncGroupCycSend(1, 1, 10, 1));
            GC.KeepAlive(My_SYNCISR);
        }

        [Fact]
        public void ShortRxPDOGivesEMCY()
        {
            Byte IsNew, BoardNo, Node;
            Byte[] Data = new Byte[8];
            UInt16 Cobid;
            int calls = 0;
            EMCYISR My_EMCYISR = () => calls++;
            Start();
            Ok(CPM100_GetEMCYID(1, 2, out Cobid, 1));
            // Node 2's default emergency COB-ID is 0x82.
            Assert.Equal(0x82, Cobid);
            Ok(CPM100_ChangeEMCYID(1, 2, 0x90, 1));
            // The board's list now follows node 2's new emergency COB-ID, 0x90.
            Ok(CPM100_SetEMCY_List(1, 2, 0x90, 1));
            Ok(CPM100_InstallEMCYISR(1, My_EMCYISR));
            Ok(Map(2, 0x202, 0, 255, 0x20010110));
            Assert.Equal(_15_CPM_DataEmpty, CPM100_ReadLastEMCY(1, 2, out IsNew, Data, 1));
            // The PDO maps 16 bits but gets 1 byte. The node then sends emergency code 0x8210
            // (little-endian 0x10, 0x82), the CANopen code for a PDO length error.
            Ok(CPM100_PDOWrite(1, 0x202, 0, 1, Data, 1));
            Ok(CPM100_ReadLastEMCY(1, 2, out IsNew, Data, 1));
            Assert.Equal((1, 1, 0x10, 0x82), (calls, IsNew, Data[0], Data[1]));
            Ok(CPM100_ReadLastEMCY(1, 2, out IsNew, Data, 1));
            Assert.Equal(0, IsNew);
            // The queued record gives board 1, node 2 and the same error bytes.
            Ok(CPM100_GetEMCYData(out BoardNo, out Node, Data));
            Assert.Equal((1, 2, 0x10, 0x82), (BoardNo, Node, Data[0], Data[1]));
            Ok(CPM100_RemoveEMCYISR(1));
            Ok(CPM100_SetEMCY_List(1, 2, 0x82, 1));
            Ok(CPM100_PDOWrite(1, 0x202, 0, 1, Data, 1));
            // The board now listens on 0x82 while node 2 still sends on 0x90, so nothing is
            // queued.
            Assert.Equal(_15_CPM_DataEmpty, CPM100_GetEMCYData(out BoardNo, out Node, Data));
            GC.KeepAlive(My_EMCYISR);
        }
    }
}
