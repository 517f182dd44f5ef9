/*
 * Holds the shared hardware bench for every test class. Each test calls Start to bring up both
 * boards and reset slave nodes 2 and 3. xUnit calls Dispose after each test to shut both boards
 * down. The helpers send every SDO and PDO setup through board 1.
 */
global using Xunit;
global using static CPM100_Net.CPM100;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CPM100_Net.Tests
{
    /// <summary>
    /// The default bench: board 1 runs at node 1, board 2 at node 4, slave nodes 2 and 3 are reset.
    /// Both boards are shut down after each test.
    /// </summary>
    public abstract class Bench : IDisposable
    {
        /// <summary>
        /// Fails the test unless the call returned the no-error code.
        /// </summary>
        protected static void Ok(int ret)
        {
            Assert.Equal(_00_CPM_NoError, ret);
        }

        protected void Start()
        {
            Ok(CPM100_InitMaster(1, 1, 0, 1));
            Ok(CPM100_InitMaster(2, 4, 0, 1));
            // NMT command 0x81 resets each node, so every test begins from the nodes' default
            // objects.
            Ok(CPM100_NMTChangeState(1, 2, 0x81, 1));
            Ok(CPM100_NMTChangeState(1, 3, 0x81, 1));
        }

        /// <summary>
        /// Works only through board 1. The reply length and an 8-byte reply buffer are thrown away,
        /// and the raw result code is returned so that tests can assert errors.
        /// </summary>
        protected static int Write(Byte Node, UInt16 Index, Byte SubIndex, params Byte[] TData)
        {
            UInt16 RDLen;
            return CPM100_SDOWriteData(1, Node, Index, SubIndex, (UInt32)TData.Length, TData, out RDLen, new Byte[8], 1);
        }

        /// <summary>
        /// Asserts success and returns only the RDLen bytes that were received, up to the 64-byte
        /// buffer.
        /// </summary>
        protected static Byte[] Read(Byte Node, UInt16 Index, Byte SubIndex)
        {
            UInt32 RDLen;
            Byte[] RData = new Byte[64];
            Ok(CPM100_SDOReadData(1, Node, Index, SubIndex, out RDLen, RData, 1));
            return RData[..(int)RDLen];
        }

        /// <summary>
        /// Sets up one PDO with a single mapping entry and event timer 0. The transmit direction
        /// (RxTx 1) uses communication object 0x1800; any other value uses 0x1400.
        /// </summary>
        protected static int Map(Byte Node, UInt16 Cobid, Byte RxTx, Byte Tx_Type, UInt32 EntryData)
        {
            return CPM100_InstallPDO_List(1, Node, Cobid, RxTx, (UInt16)(RxTx == 1 ? 0x1800 : 0x1400), Tx_Type, 0, 1, new[] { EntryData }, 1);
        }

        /// <summary>
        /// Return codes are ignored here, so a test that has already shut a board down does not
        /// fail during cleanup.
        /// </summary>
        public void Dispose()
        {
            CPM100_ShutdownMaster(1);
            CPM100_ShutdownMaster(2);
        }
    }
}
