/*
 * Tests node handling on board 1. This covers bus scans, the node list that AddNode and the remove
 * calls maintain, and checking a node against an EDS file. It also covers NMT state changes and
 * the boot-up and NMT error queues, which can be read back after each event, with or without a
 * callback installed. Each test starts from Start, so nodes 2 and 3 are freshly reset.
 */
namespace CPM100_Net.Tests
{
    public class NodeTests : Bench
    {
        /// <summary>
        /// Turns the 128-byte flag array into the ids whose entry is 1, in ascending order.
        /// </summary>
        static int[] Found(Byte[] NodeList)
        {
            return Enumerable.Range(0, 128).Where(n => NodeList[n] == 1).ToArray();
        }

        [Fact]
        public void BuildTheNodeList()
        {
            Byte[] NodeList = new Byte[128];
            UInt32 RDLen;
            Start();
            Ok(CPM100_ScanNode(1, 1, 127, NodeList, 1));
            // Node 4 is board 2 acting as a node. The scanning master's own node 1 is not listed.
            Assert.Equal(new[] { 2, 3, 4 }, Found(NodeList));
            Ok(CPM100_AddNode(1, 2, 0, 0, 100, 1));
            Ok(CPM100_AddNode(1, 3, 1, 0, 100, 1));
            Ok(CPM100_DelayAndResponseTimeout(1, 2, 10, 200, 1));
            Ok(CPM100_GetNodeList(1, NodeList, 1));
            // The node list holds only the nodes that were added, so node 4 is left out even
            // though it answered the scan.
            Assert.Equal(new[] { 2, 3 }, Found(NodeList));
            Ok(CPM100_RemoveNode(1, 3, 1));
            Ok(Write(2, 0x2000, 1, 7));
            Ok(CPM100_RemoveAndResetNode(1, 2, 1));
            // The write just before this succeeded, but after RemoveAndResetNode the same read
            // ends in an SDO abort.
            Assert.Equal(_25_CPM_Abort, CPM100_SDOReadData(1, 2, 0x2000, 1, out RDLen, new Byte[8], 1));
            Ok(CPM100_GetNodeList(1, NodeList, 1));
            Assert.Empty(Found(NodeList));
            Assert.Equal(_11_CPM_AddModeErr, CPM100_AddNode(1, 2, 3, 0, 100, 1));
            Assert.Equal(_09_CPM_NodeErr, CPM100_AddNode(1, 0, 0, 0, 100, 1));
            // Node 9 is not on the bus, so adding it times out.
            Assert.Equal(_35_CPM_Timeout, CPM100_AddNode(1, 9, 0, 0, 100, 1));
            Ok(CPM100_AddNode(1, 2, 1, 0, 100, 1));
            // Node 2 was added with mode 1, yet adding it with mode 0 still reports that the node
            // already exists.
            Assert.Equal(_10_CPM_NodeExist, CPM100_AddNode(1, 2, 0, 0, 100, 1));
        }

        [Fact]
        public void AddNodeChecksTheNodeAgainstItsEDS()
        {
            string FilePath = Path.GetTempFileName();
            Start();
            // Mode 2 checks the node against its EDS, and fails while no EDS has been loaded for
            // node 2.
            Assert.Equal(_50_CPM_LoadEDSErr, CPM100_AddNode(1, 2, 2, 0, 100, 1));
            Assert.Equal(_50_CPM_LoadEDSErr, CPM100_EDS_Load(1, 2, FilePath + ".none", 0, 100, 1));
            File.WriteAllText(FilePath, "[1000]\nDefaultValue=0x20191\n");
            // The two texts differ in the [DeviceInfo] section and in line endings. Only the
            // second one loads.
            Assert.Equal(_51_CPM_EDSFormatErr, CPM100_EDS_Load(1, 2, FilePath, 0, 100, 1));
            File.WriteAllText(FilePath, "[DeviceInfo]\r\n[1000]\r\nDefaultValue=0x20191\r\n");
            Ok(CPM100_EDS_Load(1, 2, FilePath, 0, 100, 1));
            // The file is deleted before the AddNode calls, which shows that AddNode does not read
            // it from disk.
            File.Delete(FilePath);
            // Object 0x1000 is written little-endian as 0x00020192, which differs from the EDS
            // default 0x20191, so the check fails. The next write of 0x00020191 matches and the
            // check passes.
            Ok(Write(2, 0x1000, 0, 0x92, 0x01, 0x02, 0x00));
            Assert.Equal(_14_CPM_CmdReceErr, CPM100_AddNode(1, 2, 2, 0, 100, 1));
            Ok(Write(2, 0x1000, 0, 0x91, 0x01, 0x02, 0x00));
            Ok(CPM100_AddNode(1, 2, 2, 0, 100, 1));
        }

        [Fact]
        public void NMTStates()
        {
            Byte State;
            Start();
            // These are CANopen NMT commands: 1 start (state 5), 2 stop (state 4), 0x80
            // pre-operational, 0x82 reset communication, and 0x81 reset node. The last three all
            // end in state 127. A stop is placed between them so that each step shows a change.
            foreach (var (command, state) in new (Byte, Byte)[] { (1, 5), (2, 4), (0x80, 127), (2, 4), (0x82, 127), (2, 4), (0x81, 127) })
            {
                Ok(CPM100_NMTChangeState(1, 2, command, 1));
                Ok(CPM100_NMTGetState(1, 2, out State, 1));
                Assert.Equal(state, State);
            }
            // 3 is not an NMT command.
            Assert.Equal(_13_CPM_UnknowCmd, CPM100_NMTChangeState(1, 2, 3, 1));
            Assert.Equal(_35_CPM_Timeout, CPM100_NMTGetState(1, 9, out State, 1));
        }

        [Fact]
        public void BootUpCallback()
        {
            Byte BoardNo, Node;
            int calls = 0;
            BOOTISR My_BOOTISR = () => calls++;
            Start();
            Ok(CPM100_InstallBootUpISR(1, My_BOOTISR));
            Ok(CPM100_AddNode(1, 2, 0, 0, 100, 1));
            Ok(CPM100_AddNode(1, 4, 0, 0, 100, 1));
            // Resetting node 2 makes it send a boot-up message, which is the first callback. Node
            // 4's boot-up arrives later, when board 2 sends its own.
            Ok(CPM100_NMTChangeState(1, 2, 0x81, 1));
            Assert.Equal(1, calls);
            Ok(CPM100_GetBootUpNodeAfterAdd(out BoardNo, out Node));
            Assert.Equal((1, 2), (BoardNo, Node));
            Ok(CPM100_MasterSendBootupMsg(2, 1));
            Ok(CPM100_GetBootUpNodeAfterAdd(out BoardNo, out Node));
            Assert.Equal((2, 1, 4), (calls, BoardNo, Node));
            // Both boot-up records have been read, so the queue is empty.
            Assert.Equal(_15_CPM_DataEmpty, CPM100_GetBootUpNodeAfterAdd(out BoardNo, out Node));
            Ok(CPM100_RemoveBootUpISR(1));
            // With the callback removed, re-initialising board 2 still queues node 4's boot-up but
            // leaves the count at 2.
            Ok(CPM100_InitMaster(2, 4, 0, 1));
            Ok(CPM100_GetBootUpNodeAfterAdd(out BoardNo, out Node));
            Assert.Equal((2, 1, 4), (calls, BoardNo, Node));
            // Keeps the delegate reachable until this point, so it cannot be collected while board
            // 1 still holds the callback.
            GC.KeepAlive(My_BOOTISR);
        }

        [Fact]
        public void NMTErrorCallback()
        {
            Byte BoardNo, Node, NMTErrMode;
            int calls = 0;
            NMTErrISR My_NMTErrISR = () => calls++;
            Start();
            Ok(CPM100_InstallNMTErrISR(1, My_NMTErrISR));
            Ok(CPM100_NMTHeartbeat(1, 2, 100, 200, 1));
            // The third argument ends up in node 2's object 0x1017 as a little-endian 16-bit
            // value.
            Assert.Equal(new Byte[] { 100, 0 }, Read(2, 0x1017, 0));
            Assert.Equal(_15_CPM_DataEmpty, CPM100_GetNMTError(out BoardNo, out Node, out NMTErrMode));
            // In this test, 100 against 200 gives no error, while 0 for node 3 here and 300 later
            // each give a heartbeat event.
            Ok(CPM100_NMTHeartbeat(1, 3, 0, 200, 1));
            Ok(CPM100_GetNMTError(out BoardNo, out Node, out NMTErrMode));
            Assert.Equal((1, 1, 3, CPM_Heartbeat_Event), (calls, BoardNo, Node, NMTErrMode));
            Ok(CPM100_NMTGuarding(1, 4, 100, 3, 1));
            // Board 2 plays node 4, so shutting it down stops the guarding replies and raises a
            // guarding event.
            Ok(CPM100_ShutdownMaster(2));
            Ok(CPM100_GetNMTError(out BoardNo, out Node, out NMTErrMode));
            Assert.Equal((2, 1, 4, CPM_Node_Guarding_Event), (calls, BoardNo, Node, NMTErrMode));
            Ok(CPM100_RemoveNMTErrISR(1));
            Ok(CPM100_NMTHeartbeat(1, 3, 300, 200, 1));
            Ok(CPM100_GetNMTError(out BoardNo, out Node, out NMTErrMode));
            // After RemoveNMTErrISR, the event is still queued but the callback count stays at 2.
            Assert.Equal((2, 3, CPM_Heartbeat_Event), (calls, Node, NMTErrMode));
            GC.KeepAlive(My_NMTErrISR);
        }
    }
}
