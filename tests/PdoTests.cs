/*
 * Tests PDO handling through board 1. It builds PDO mappings on node 2 and reads back what the
 * library records. It checks that bad numbers, COB-IDs and mapping sizes are rejected. It
 * exchanges data with a node by remote request, by write and by polling, and it lets board 2 play
 * node 4 so that callbacks can receive and answer board 1's PDOs.
 */
namespace CPM100_Net.Tests
{
    public class PdoTests : Bench
    {
        [Fact]
        public void PDOSetUp()
        {
            Byte PDO_Cnt, RxTx, Tx_Type, Entry_Cnt;
            UInt16 PDONo, Event_Timer;
            UInt16[] Id_List = new UInt16[8];
            UInt32[] Map_Data = new UInt32[8];
            Start();
            Ok(CPM100_GetRxPDOID(1, 2, out PDO_Cnt, Id_List, 1));
            // Node 2 lists 4 receive PDOs at 0x1400 to 0x1403 and 4 transmit PDOs at 0x1800 to
            // 0x1803.
            Assert.Equal((4, 0x1400, 0x1403), (PDO_Cnt, Id_List[0], Id_List[3]));
            Ok(CPM100_GetTxPDOID(1, 2, out PDO_Cnt, Id_List, 1));
            Assert.Equal((4, 0x1800, 0x1803), (PDO_Cnt, Id_List[0], Id_List[3]));
            Ok(CPM100_InstallPDO(1, 2, 0x202, 0, 0x1401, 1));
            // 0x20000108 maps 0x2000 sub 1 as 8 bits, and 0x20000210 maps 0x2000 sub 2 as 16 bits.
            // The fifth argument is the entry's position.
            Ok(CPM100_DynamicPDO(1, 2, 0x202, 0, 1, 0x20000108, 1));
            Ok(CPM100_DynamicPDO(1, 2, 0x202, 0, 2, 0x20000210, 1));
            Ok(CPM100_PDOTxType(1, 0x202, 1, 1));
            Ok(CPM100_PDOEventTimer(1, 0x202, 100, 1));
            Ok(CPM100_PDOInhibitTime(1, 0x202, 10, 1));
            // Removing entry 1 leaves 0x20000210 as the only entry, so Map_Data[0] holds it and
            // the entry count is 1. The transmit type and event timer are kept.
            Ok(CPM100_RemovePDO(1, 2, 0x202, 1, 1));
            Ok(CPM100_GetPDOMapInfo(1, 0x202, out PDONo, out RxTx, out Tx_Type, out Event_Timer, out Entry_Cnt, Map_Data, 1));
            Assert.Equal((0x1401, 0, 1, 100, 1, 0x20000210u), (PDONo, RxTx, Tx_Type, Event_Timer, Entry_Cnt, Map_Data[0]));
            // Sets up a transmit PDO with type 254, event timer 50 and two entries in one call.
            Ok(CPM100_InstallPDO_List(1, 2, 0x182, 1, 0x1800, 254, 50, 2, new UInt32[] { 0x20000108, 0x20000210 }, 1));
            Ok(CPM100_ChangePDOID(1, 0x182, 0x183, 1));
            // Only the first entry stays in use, so the count is 1 and the entry is 0x20000108.
            Ok(CPM100_PDOUseEntry(1, 0x183, 1, 1));
            Ok(CPM100_GetPDOMapInfo(1, 0x183, out PDONo, out RxTx, out Tx_Type, out Event_Timer, out Entry_Cnt, Map_Data, 1));
            Assert.Equal((0x1800, 1, 254, 50, 1, 0x20000108u), (PDONo, RxTx, Tx_Type, Event_Timer, Entry_Cnt, Map_Data[0]));
            Ok(CPM100_RemovePDO_List(1, 2, 0x183, 0, 1));
            // The whole PDO was removed, so removing an entry fails, and the old COB-ID 0x182 is
            // unknown after the rename.
            Assert.Equal(_32_CPM_PDOEntryErr, CPM100_RemovePDO(1, 2, 0x183, 1, 1));
            Assert.Equal(_27_CPM_COBIDErr, CPM100_PDOTxType(1, 0x182, 1, 1));
        }

        [Fact]
        public void PDOSetUpRejectsBadNumbersAndMappings()
        {
            Start();
            // 0x1800 is a transmit communication object, but direction 0 asks for a receive PDO.
            Assert.Equal(_30_CPM_PDONumErr, CPM100_InstallPDO(1, 2, 0x202, 0, 0x1800, 1));
            // 0x800 is past the 11-bit CAN identifier range, which ends at 0x7FF.
            Assert.Equal(_27_CPM_COBIDErr, CPM100_InstallPDO(1, 2, 0x800, 0, 0x1400, 1));
            Ok(CPM100_InstallPDO(1, 2, 0x202, 0, 0x1400, 1));
            // COB-ID 0x202 is already set up for node 2, so node 3 cannot have it.
            Assert.Equal(_28_CPM_PDOInstErr, CPM100_InstallPDO(1, 3, 0x202, 0, 0x1400, 1));
            // Entry position 9 is refused.
            Assert.Equal(_32_CPM_PDOEntryErr, CPM100_DynamicPDO(1, 2, 0x202, 0, 9, 0x20000108, 1));
            // A 64-bit entry (0x40) fills all 8 bytes of the PDO, so adding another 8 bits fails.
            Ok(CPM100_DynamicPDO(1, 2, 0x202, 0, 1, 0x20000140, 1));
            Assert.Equal(_31_CPM_PDOSetErr, CPM100_DynamicPDO(1, 2, 0x202, 0, 2, 0x20000108, 1));
        }

        [Fact]
        public void PDOExchangeWithANode()
        {
            Byte IsNew, DLen;
            Byte[] Data = new Byte[16], IsNews = new Byte[2], DLens = new Byte[2];
            UInt16[] Cobid = { 0x182, 0x202 };
            Start();
            Ok(Write(2, 0x2000, 1, 0x11, 0x22));
            Ok(Map(2, 0x182, 1, 255, 0x20000110));
            // Receive PDO 0x202 carries two one-byte entries, 0x2001 sub 1 and 0x2001 sub 2.
            Ok(CPM100_InstallPDO_List(1, 2, 0x202, 0, 0x1400, 255, 0, 2, new UInt32[] { 0x20010108, 0x20010208 }, 1));
            // Nothing has arrived on 0x182 yet, so there is no last data.
            Assert.Equal(_15_CPM_DataEmpty, CPM100_GetPDOLastData(1, 0x182, out IsNew, out DLen, Data, 1));
            Ok(CPM100_PDORemote(1, 0x182, out DLen, Data, 1));
            Assert.Equal(new Byte[] { 0x11, 0x22 }, Data[..DLen]);
            Ok(CPM100_GetPDOLastData(1, 0x182, out IsNew, out DLen, Data, 1));
            Assert.Equal((1, 2), (IsNew, DLen));
            // The first read reports new data. Reading it clears the flag, so the second read gets
            // IsNew 0.
            Ok(CPM100_GetPDOLastData(1, 0x182, out IsNew, out DLen, Data, 1));
            Assert.Equal(0, IsNew);
            Ok(CPM100_PDOWrite(1, 0x202, 0, 2, new Byte[] { 0x33, 0x44 }, 1));
            // PDOWrite takes an offset and a length. The first call writes both bytes, then the
            // fast call overwrites byte 1 with 0x55, so the node ends up with 0x33 and 0x55.
            Ok(CPM100_PDOWrite_Fast(1, 0x202, 1, 1, new Byte[] { 0x55 }));
            Assert.Equal(new Byte[] { 0x33 }, Read(2, 0x2001, 1));
            Assert.Equal(new Byte[] { 0x55 }, Read(2, 0x2001, 2));
            // Offset 7 plus length 2 reaches past byte 8, beyond both the two mapped bytes and the
            // 8-byte frame.
            Assert.Equal(_26_CPM_PDOLenErr, CPM100_PDOWrite(1, 0x202, 7, 2, Data, 1));
            Ok(Write(2, 0x2000, 1, 0x66, 0x77));
            // Polls the first listed COB-ID, 0x182, which picks up the new 0x66, 0x77.
            Ok(CPM100_SetPDORemotePolling(1, 1, Cobid, 10, 1));
            Ok(CPM100_GetMultiPDOData(1, 2, Cobid, IsNews, DLens, Data, 1));
            // GetMultiPDOData gives each COB-ID an 8-byte slot, so 0x182 starts at Data[0] and
            // 0x202 starts at Data[8].
            Assert.Equal(new Byte[] { 0x66, 0x77, 0x33, 0x55 }, new[] { Data[0], Data[1], Data[8], Data[9] });
            Ok(CPM100_NMTChangeState(1, 2, 2, 1));
            // A stopped node does not answer the remote request.
            Assert.Equal(_35_CPM_Timeout, CPM100_PDORemote_Fast(1, 0x182));
        }

        [Fact]
        public void CardAsPDOSlave()
        {
            Byte BoardNo = 0, WLen = 0, DLen;
            UInt16 CobId = 0;
            Byte[] WData = new Byte[8], Data = new Byte[8];
            // The callbacks copy board 2's event into the test's locals. The remote callback also
            // answers with the two bytes 0xBE, 0xEF.
            RxPDOISR My_RxPDOISR = () => Ok(CPM100_GetMasterRxPDOEvent(out BoardNo, out CobId, out WLen, WData));
            RemotePDOISR My_RemotePDOISR = () =>
            {
                Ok(CPM100_GetMasterRemotePDOEvent(out BoardNo, out CobId));
                Ok(CPM100_ResponseMasterPDO(BoardNo, CobId, 2, new Byte[] { 0xBE, 0xEF }));
            };
            Start();
            // Board 1 sets up PDOs for node 4, the id that board 2 took in Start.
            Ok(CPM100_InstallPDO(1, 4, 0x204, 0, 0x1400, 1));
            Ok(CPM100_InstallPDO(1, 4, 0x184, 1, 0x1800, 1));
            Ok(CPM100_InstallRxPDOISR(2, My_RxPDOISR));
            Ok(CPM100_InstallRemotePDOISR(2, My_RemotePDOISR));
            Ok(CPM100_PDOWrite(1, 0x204, 0, 3, new Byte[] { 1, 2, 3 }, 1));
            // This assertion relies on board 2's callback having run by the time PDOWrite returns.
            Assert.Equal((2, 0x204, 3), (BoardNo, CobId, WLen));
            Assert.Equal(new Byte[] { 1, 2, 3 }, WData[..3]);
            Ok(CPM100_PDORemote(1, 0x184, out DLen, Data, 1));
            Assert.Equal((2, 0x184), (BoardNo, CobId));
            Assert.Equal(new Byte[] { 0xBE, 0xEF }, Data[..DLen]);
            Ok(CPM100_RemoveRxPDOISR(2));
            Ok(CPM100_RemoveRemotePDOISR(2));
            WLen = 0;
            Ok(CPM100_PDOWrite(1, 0x204, 0, 1, Data, 1));
            // With the callback removed, WLen keeps the 0 it was reset to.
            Assert.Equal(0, WLen);
            GC.KeepAlive(My_RxPDOISR);
            GC.KeepAlive(My_RemotePDOISR);
        }
    }
}
