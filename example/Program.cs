/*
 * Demonstrates the CPM100 CANopen master calls in a working order. Boards are listed first, then
 * board 1 is started as master node 1. Node 2 is found and added, put in operational state,
 * written and read over SDO, and given a TxPDO that is fetched by remote request, before the
 * master is shut down. Each step prints its result code beside the values it produced.
 */
using System;
using System.Linq;
using CPM100_Net;

namespace CPM100_Example
{
    /// <summary>
    /// Lists the boards, runs board 1 as master and takes node 2 through the library's main calls,
    /// printing each call's result code and values.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Pads the call name to 24 columns and the result code to 3, so the output lines up in
        /// columns.
        /// </summary>
        static void Show(string call, int ret, string values)
        {
            Console.WriteLine("{0,-24} ret={1,-3} {2}", call, ret, values);
        }

        static void Main()
        {
            Byte BoardNo, State, DLen;
            UInt32 RDLen;
            UInt16 WDLen;
            Byte[] NodeList = new Byte[128], RData = new Byte[8], Data = new Byte[8];

            // The board count is fetched again on each pass; positions start at 0.
            for (Byte i = 0; i < CPM100.CPM100_TotalBoard(); i++)
            {
                Show("CPM100_GetBoardSwitchNo", CPM100.CPM100_GetBoardSwitchNo(i, out BoardNo), "board " + i + ": DIP " + BoardNo);
            }
            Show("CPM100_InitMaster", CPM100.CPM100_InitMaster(1, 1, 0, 1), "board 1 as node 1");
            // Scans node ids 1 to 127. NodeList has one byte per node id, and an entry set to 1
            // marks a node that answered.
            int ret = CPM100.CPM100_ScanNode(1, 1, 127, NodeList, 1);
            Show("CPM100_ScanNode", ret, "nodes " + string.Join(",", Enumerable.Range(0, 128).Where(n => NodeList[n] == 1)));
            Show("CPM100_AddNode", CPM100.CPM100_AddNode(1, 2, 0, 0, 100, 1), "node 2");
            // NMT command 1 is the CANopen start command, which puts node 2 into the operational
            // state.
            Show("CPM100_NMTChangeState", CPM100.CPM100_NMTChangeState(1, 2, 1, 1), "start node 2");
            Show("CPM100_NMTGetState", CPM100.CPM100_NMTGetState(1, 2, out State, 1), "state " + State);
            // Sends the two bytes 0x34, 0x12 to object 0x2000 sub 1. The reply length and reply
            // bytes go into WDLen and RData and are not printed.
            Show("CPM100_SDOWriteData", CPM100.CPM100_SDOWriteData(1, 2, 0x2000, 1, 2, new Byte[] { 0x34, 0x12 }, out WDLen, RData, 1), "0x2000/1 = 34-12");
            // Only the first RDLen bytes of RData are printed, so the output is the two bytes
            // written above.
            Show("CPM100_SDOReadData", CPM100.CPM100_SDOReadData(1, 2, 0x2000, 1, out RDLen, RData, 1), "0x2000/1 = " + BitConverter.ToString(RData, 0, (int)RDLen));
            // The entry 0x20000110 packs index 0x2000, sub-index 0x01 and a length of 0x10 (16
            // bits), so the PDO carries two bytes.
            Show("CPM100_InstallPDO_List", CPM100.CPM100_InstallPDO_List(1, 2, 0x182, 1, 0x1800, 1, 0, 1, new UInt32[] { 0x20000110 }, 1), "TxPDO 0x182 maps 0x2000/1");
            Show("CPM100_PDORemote", CPM100.CPM100_PDORemote(1, 0x182, out DLen, Data, 1), "0x182 = " + BitConverter.ToString(Data, 0, DLen));
            Show("CPM100_ShutdownMaster", CPM100.CPM100_ShutdownMaster(1), "board 1");
        }
    }
}
