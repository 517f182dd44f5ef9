using System;
using CPM100_Net;

namespace CPM100_Example
{
    /// <summary>
    /// Lists the boards, runs board 1 as master and takes node 2 through the jobs of the library,
    /// printing each call's result code and values.
    /// </summary>
    class Program
    {
        static void Show(string call, int ret, string values = "")
        {
            Console.WriteLine("{0,-28} ret={1,-3} {2}", call, ret, values);
        }

        static void Main()
        {
            Byte BoardNo, State, DLen;
            UInt32 RDLen;
            UInt16 WDLen;
            Byte[] NodeList = new Byte[128], RData = new Byte[8], Data = new Byte[8];

            Show("CPM100_GetVersion", 0, "0x" + CPM100.CPM100_GetVersion().ToString("X4"));
            int total = CPM100.CPM100_TotalBoard();
            Show("CPM100_TotalBoard", 0, total.ToString());
            for (Byte i = 0; i < total; i++)
            {
                Show("CPM100_GetBoardSwitchNo", CPM100.CPM100_GetBoardSwitchNo(i, out BoardNo), "board " + i + ": DIP " + BoardNo);
            }

            Show("CPM100_InitMaster", CPM100.CPM100_InitMaster(1, 1, 0, 1), "board 1, node 1");
            int ret = CPM100.CPM100_ScanNode(1, 1, 127, NodeList, 1);
            string found = "";
            for (int n = 1; n < 128; n++)
            {
                if (NodeList[n] == 1)
                {
                    found += " " + n;
                }
            }
            Show("CPM100_ScanNode", ret, "nodes" + found);
            Show("CPM100_AddNode", CPM100.CPM100_AddNode(1, 2, 0, 0, 100, 1), "node 2");
            Show("CPM100_NMTChangeState", CPM100.CPM100_NMTChangeState(1, 2, 1, 1), "node 2 start");
            Show("CPM100_NMTGetState", CPM100.CPM100_NMTGetState(1, 2, out State, 1), "state " + State);

            Byte[] TData = { 0x34, 0x12 };
            Show("CPM100_SDOWriteData", CPM100.CPM100_SDOWriteData(1, 2, 0x2000, 1, 2, TData, out WDLen, RData, 1), "0x2000/1 = 34 12");
            Show("CPM100_SDOReadData", CPM100.CPM100_SDOReadData(1, 2, 0x2000, 1, out RDLen, RData, 1), "0x2000/1 = " + BitConverter.ToString(RData, 0, (int)RDLen));

            UInt32[] EntryData = { 0x20000110 };
            Show("CPM100_InstallPDO_List", CPM100.CPM100_InstallPDO_List(1, 2, 0x182, 1, 0x1800, 1, 0, 1, EntryData, 1), "TxPDO 0x182 maps 0x2000/1");
            Show("CPM100_PDORemote", CPM100.CPM100_PDORemote(1, 0x182, out DLen, Data, 1), "0x182 = " + BitConverter.ToString(Data, 0, DLen));

            Show("CPM100_ShutdownMaster", CPM100.CPM100_ShutdownMaster(1), "board 1");
        }
    }
}
