/*
 * Checks board discovery and the master's lifecycle on board 1. The tests cover version, board
 * count, switch number, board info and CAN status. They also cover master mode, firmware and
 * boot-up calls, and the error codes returned for bad board numbers, node ids, modes and calls on
 * a board that is not running.
 */
namespace CPM100_Net.Tests
{
    public class MasterTests : Bench
    {
        [Fact]
        public void FindTheBoards()
        {
            Byte BoardNo, bStatus;
            UInt32 dwVID, dwDID, dwSVID, dwSDID, dwSAuxID, dwIrqNo;
            Assert.NotEqual(0, CPM100_GetVersion());
            // On this bench, position 1 reports switch number 2. Position 2 is rejected because
            // positions stop at one below the board count.
            Assert.Equal(2, CPM100_TotalBoard());
            Ok(CPM100_GetBoardSwitchNo(1, out BoardNo));
            Assert.Equal(2, BoardNo);
            Assert.Equal(_03_CPM_BoardNumberErr, CPM100_GetBoardSwitchNo(2, out BoardNo));
            Ok(CPM100_GetBoardInf(2, out dwVID, out dwDID, out dwSVID, out dwSDID, out dwSAuxID, out dwIrqNo));
            Ok(CPM100_GetCANStatus(1, out bStatus));
            // The CAN status is 0 before InitMaster and 1 once Start has run.
            Assert.Equal(0, bStatus);
            Start();
            Ok(CPM100_GetCANStatus(1, out bStatus));
            Assert.Equal(1, bStatus);
        }

        [Fact]
        public void RunTheMaster()
        {
            Byte Mode;
            UInt16 Fir_Ver;
            Start();
            Ok(CPM100_SetMasterMode(1, 2, 1));
            Ok(CPM100_GetMasterMode(1, out Mode, 1));
            Assert.Equal(2, Mode);
            // Mode 2 is accepted and read back, while mode 4 is refused as a configuration error.
            Assert.Equal(_05_CPM_ConfigErr, CPM100_SetMasterMode(1, 4, 1));
            Ok(CPM100_GetFirmwareVersion(1, out Fir_Ver, 1));
            Ok(CPM100_MasterSendBootupMsg(1, 1));
            Ok(CPM100_ShutdownMaster(1));
            // After shutdown, board 1 answers MasterNotInit, even to a second shutdown.
            Assert.Equal(_07_CPM_MasterNotInit, CPM100_GetMasterMode(1, out Mode, 1));
            Assert.Equal(_07_CPM_MasterNotInit, CPM100_ShutdownMaster(1));
            // Board 3 is not on the bench. Node ids 0 and 128 fall outside 1 to 127, and a third
            // argument of 8 is refused.
            Assert.Equal(_03_CPM_BoardNumberErr, CPM100_InitMaster(3, 1, 0, 1));
            Assert.Equal(_09_CPM_NodeErr, CPM100_InitMaster(1, 0, 0, 1));
            Assert.Equal(_09_CPM_NodeErr, CPM100_InitMaster(1, 128, 0, 1));
            Assert.Equal(_05_CPM_ConfigErr, CPM100_InitMaster(1, 1, 8, 1));
            // Board 1 is still not running because each InitMaster since the shutdown failed.
            Assert.Equal(_07_CPM_MasterNotInit, CPM100_MasterSendBootupMsg(1, 1));
        }
    }
}
