using System;
using System.Runtime.InteropServices;

namespace CPM100_Net
{
    /// <summary>
    /// Holds only constants, static native entry points into CPM100U.dll and callback delegate
    /// types, so it is never meant to be instantiated. Nearly every call takes the board number
    /// first, and most return one of the error codes below as a UInt16.
    /// </summary>
    public class CPM100
    {
        #region 錯誤代碼
        /// <summary>
        /// The native functions return UInt16 while these constants are int, so a comparison such
        /// as ret == _00_CPM_NoError widens the return value and works without a cast. Zero is the
        /// only success value.
        /// </summary>
        public const int _00_CPM_NoError = 0;       // 函式執行無誤
        public const int _01_CPM_DriverError = 1;   // 無法開啟設備驅動程式
        /// <summary>
        /// Board numbers are the DIP switch values 1 to 7 read by CPM100_GetBoardSwitchNo. They are
        /// not the 0-based count index that CPM100_GetBoardSwitchNo takes as its first argument.
        /// </summary>
        public const int _03_CPM_BoardNumberErr = 3;// Board No錯誤
        public const int _05_CPM_ConfigErr = 5;     // Config錯誤
        public const int _06_CPM_MasterInitErr = 6; // 初始化失敗
        public const int _07_CPM_MasterNotInit = 7; // 未初始化
        public const int _08_CPM_ListenMode = 8;    // 模式錯誤
        /// <summary>
        /// Node IDs run from 1 to 127, as stated for CPM100_InitMaster.
        /// </summary>
        public const int _09_CPM_NodeErr = 9;       // Node ID錯誤
        /// <summary>
        /// Returned when CPM100_AddNode is called for a node that is already registered. A second
        /// add is rejected, not merged.
        /// </summary>
        public const int _10_CPM_NodeExist = 10;    // Node已註冊
        /// <summary>
        /// AddMode accepts only 0, 1 or 2, the modes listed for CPM100_AddNode.
        /// </summary>
        public const int _11_CPM_AddModeErr = 11;   // Add模式錯誤
        public const int _12_CPM_TxBusy = 12;       // 傳送Buffer已滿
        public const int _13_CPM_UnknowCmd = 13;    // 未知的命令
        /// <summary>
        /// The response came back but was not valid. This differs from _35_CPM_Timeout, where no
        /// response arrived.
        /// </summary>
        public const int _14_CPM_CmdReceErr = 14;   // 接收的回應有錯誤
        /// <summary>
        /// The call found no data to return.
        /// </summary>
        public const int _15_CPM_DataEmpty = 15;    // 無資料
        public const int _16_CPM_MemAllocErr = 16;  // 記憶體不足
        public const int _17_CPM_SendCycMsgErr = 17;// 命令發送失敗
        public const int _18_CPM_StatusErr = 18;    // 狀態錯誤
        public const int _20_CPM_SetGuardErr = 20;  // 設定Guard失敗
        public const int _21_CPM_SetHbeatErr = 21;  // 設定Heartbeat失敗
        /// <summary>
        /// Covers the SDO segment length check during a transfer.
        /// </summary>
        public const int _22_CPM_SegLenErr = 22;    // SDO傳輸中資料長度錯誤
        public const int _23_CPM_SegToggleErr = 23; // SDO傳輸中Toggle bit錯誤
        public const int _24_CPM_SegWriteErr = 24;  // SDO傳輸中寫入遠端命令失敗
        /// <summary>
        /// The remote node aborted the SDO transfer. The abort comes from the node, not from the
        /// local card.
        /// </summary>
        public const int _25_CPM_Abort = 25;        // SDO傳輸中被遠端終止
        /// <summary>
        /// PDO data is limited to the length of a single CAN frame, including the Offset given to
        /// CPM100_PDOWrite.
        /// </summary>
        public const int _26_CPM_PDOLenErr = 26;    // PDO資料長度錯誤
        public const int _27_CPM_COBIDErr = 27;     // PDO或其它命令的COB-ID有誤
        public const int _28_CPM_PDOInstErr = 28;   // 註冊PDO失敗
        public const int _29_CPM_PDODynaErr = 29;   // 動態註冊PDO失敗
        /// <summary>
        /// PDO numbers are checked against the node's PDO objects, which lie in 0x1400 to 0x1600
        /// for Rx and 0x1800 to 0x1A00 for Tx.
        /// </summary>
        public const int _30_CPM_PDONumErr = 30;    // PDO編號錯誤
        public const int _31_CPM_PDOSetErr = 31;    // 設定PDO Mapping失敗
        public const int _32_CPM_PDOEntryErr = 32;  // PDO Mapping項目數目錯誤
        public const int _33_CPM_SetCobIdErr = 33;  // 設定SYNC或EMCY的COB-ID失敗
        /// <summary>
        /// Cyclic SYNC entries are stored in a fixed buffer, and this code is returned once that
        /// buffer is full.
        /// </summary>
        public const int _34_CPM_CycFullErr = 34;   // 週期性SYNC的緩衝區已滿
        public const int _35_CPM_Timeout = 35;      // 遠端回應逾時
        public const int _36_CPM_DataLenErr = 36;   // 資料長度錯誤
        /// <summary>
        /// Every PDO updated into a sync group must use the same SYNC COB-ID as the first PDO
        /// already in the group.
        /// </summary>
        public const int _37_CPM_SyncIdDifferent = 37; //更新時PDO與第一個PDO的SYNC ID不同
        /// <summary>
        /// Code 40 reports that a command is still running, not that it failed. A caller that
        /// treats every nonzero result as an error would misread it.
        /// </summary>
        public const int _40_CPM_Wait = 40;          // 命令執行中
        /// <summary>
        /// Code 41 marks a command still being handled in the library's worker thread. Like 40, it
        /// is a pending state rather than a final result.
        /// </summary>
        public const int _41_CPM_Processing = 41;   // 命令執行緒中

        /// <summary>
        /// Returned by CPM100_EDS_Load when the file cannot be read. A file that is read but
        /// malformed gives 51 instead.
        /// </summary>
        public const int _50_CPM_LoadEDSErr = 50;    // 讀取EDS檔案失敗
        public const int _51_CPM_EDSFormatErr = 51;  // EDS檔案格式錯誤
        #endregion

        #region 事件代碼
        /// <summary>
        /// These two values are NMTErrMode results from CPM100_GetNMTError.
        /// </summary>
        public const int CPM_Node_Guarding_Event = 1;
        public const int CPM_Heartbeat_Event = 2;
        /// <summary>
        /// These reuse the numbers 1 and 2 for the State result of CPM100_GetSYNCGroupStopState.
        /// Compare each result only against its own pair, because CPM_SYNC_GROUP_COMPLETE equals
        /// CPM_Node_Guarding_Event.
        /// </summary>
        public const int CPM_SYNC_GROUP_COMPLETE = 1;
        public const int CPM_SYNC_GROUP_FAIL = 2;
        #endregion

        //---------------------------------------------Function----------------------------------------------//
        #region 
        //Get the version
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetVersion();

        //Get the total number of CPM-100 in PC, each board support only one CAN channel.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_TotalBoard();

        //Get the DIP switch number on the board (from 1 to 7).
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetBoardSwitchNo(Byte BoardCntNo, out Byte BoardNo);

        //Get the PCI device information of board.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetBoardInf(Byte BoardNo, out UInt32 dwVID, out UInt32 dwDID, out UInt32 dwSVID, out UInt32 dwSDID, out UInt32 dwSAuxID, out UInt32 dwIrqNo);

        //Get the CAN's status
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetCANStatus(Byte BoardNo, out Byte bStatus);

        //Set the function timeout value.
        [DllImport("CPM100U.dll")]
        public static extern void CPM100_SetFunctionTimeout(Byte BoardNo, UInt32 FunTimeout);
        #endregion

        #region Master Control
        //Initialized the CPM-100 as CANopen master, BoardNo is 1~7, Node is 1~127, BaudRate is 1M~10K and BlockMode is ON/OFF
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InitMaster(Byte BoardNo, Byte Node, Byte BaudRate, Byte BlockMode);

        //Shut down the CPM-100 master mode and restore the CAN chip to initial status
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ShutdownMaster(Byte BoardNo);

        //Send a master boot-up message
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_MasterSendBootupMsg(Byte BoardNo, Byte BlockMode);

        //Change the network mode of CPM-100, Mode : J1939 Mode-2, CANopen Mode-3.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SetMasterMode(Byte BoardNo, Byte Mode, Byte BlockMode);

        //Get the network's mode of CPM-100 
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetMasterMode(Byte BoardNo, out Byte Mode, Byte BlockMode);

        //Get the firmware version from CPM-100 
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetFirmwareVersion(Byte BoardNo, out UInt16 Fir_Ver, Byte BlockMode);

        //Load the EDS file into CPM-100 for EDS Checking.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_EDS_Load(Byte BoardNo, Byte Node, String FilePath, UInt16 DelayTime, UInt16 ResTimeout, Byte BlockMode);

        //Add nodes to network with Block Mode : ON/OFF and Add Mode : 0(Delay/Responsee Timeout)/1(NMT state)/2(EDS Checking).
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_AddNode(Byte BoardNo, Byte Node, Byte AddMode, UInt16 DelayTime, UInt16 ResTimeout, Byte BlockMode);

        //Remove a node from network.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveNode(Byte BoardNo, Byte Node, Byte BlockMode);

        //Remove a node from network after reset it.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveAndResetNode(Byte BoardNo, Byte Node, Byte BlockMode);

        //When add a node with parameter AddMode = 0, this function will change the value of delay/response timeout and then check that node's situation.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_DelayAndResponseTimeout(Byte BoardNo, Byte Node, UInt16 DelayTime, UInt16 ResTimeout, Byte BlockMode);

        //Scan the nodes on network and return the scan result.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ScanNode(Byte BoardNo, Byte S_Node, Byte E_Node, [In, Out] Byte[] NodeList, Byte BlockMode);

        //Get the existed node list of CPM-100 on network.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetNodeList(Byte BoardNo, [In, Out] Byte[] NodeList, Byte BlockMode);

        //Change the NMT state of node.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_NMTChangeState(Byte BoardNo, Byte Node, Byte State, Byte BlockMode);

        //Get the current NMT state of node.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_NMTGetState(Byte BoardNo, Byte Node, out Byte State, Byte BlockMode);

        //Set the value of node guarding protocol.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_NMTGuarding(Byte BoardNo, Byte Node, UInt16 GuardTime, Byte LiftTime, Byte BlockMode);

        //Set the value of node heartbeat protocol.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_NMTHeartbeat(Byte BoardNo, Byte Node, UInt16 ProduceTime, UInt16 ConsumeTime, Byte BlockMode);

        //Read the data of slave's object dictionary.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SDOReadData(Byte BoardNo, Byte Node, UInt16 Index, Byte SubIndex, out UInt32 RDLen, [In, Out] Byte[] RData, Byte BlockMode);

        //Read the file data of slave using SDO segmented protocol.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SDOReadFile(Byte BoardNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 Start, UInt32 Len, out UInt32 RDLen, [In, Out] Byte[] RData);

        //Download the data to slave's object dictionary
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SDOWriteData(Byte BoardNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 TDLen, [In, Out] Byte[] TData, out UInt16 RDLen, [In, Out] Byte[] RData, Byte BlockMode);

        //Cancel the SDO transfer
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SDOAbortTransmit(Byte BoardNo, Byte Node, UInt16 Index, Byte SubIndex, UInt32 TData, Byte BlockMode);

        //Write PDO data.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDOWrite(Byte BoardNo, UInt16 Cobid, Byte Offset, Byte DLen, [In, Out] Byte[] Data, Byte BlockMode);

        //Write PDO data.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDOWrite_Fast(Byte BoardNo, UInt16 Cobid, Byte Offset, Byte DLen, [In, Out] Byte[] Data);

        //Read the data of remote TxPDO using polling method.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDORemote(Byte BoardNo, UInt16 Cobid, out Byte DLen, [In, Out] Byte[] Data, Byte BlockMode);

        //Read the data of remote TxPDO using polling method with block mode ON.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDORemote_Fast(Byte BoardNo, UInt16 Cobid);

        //Set the cobid list for getting remote PDOs and period between each request.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SetPDORemotePolling(Byte BoardNo, Byte PDOCnt, [In, Out] UInt16[] Cobid, UInt16 Polling_Time, Byte BlockMode);

        //Read the latest data of TxPDO in CPM-100 internal buffer.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetPDOLastData(Byte BoardNo, UInt16 Cobid, out Byte IsNew, out Byte DLen, [In, Out] Byte[] Data, Byte BlockMode);

        //Read the latest data of TxPDO in CPM-100 internal buffer with block mode ON.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetPDOLastData_Fast(Byte BoardNo, UInt16 Cobid, out Byte DLen, [In, Out] Byte[] Data);

        //Read the latest data of multi TxPDOs in CPM-100 internal buffer.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetMultiPDOData(Byte BoardNo, Byte PDOCnt, [In, Out] UInt16[] Cobid, [In, Out] Byte[] IsNew, [In, Out] Byte[] DLen, [In, Out] Byte[] Data, Byte BlockMode);

        //Read the latest data of multi TxPDOs in CPM-100 internal buffer with block mode ON.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetMultiPDOData_Fast(Byte BoardNo, Byte PDOCnt, [In, Out] UInt16[] Cobid, [In, Out] Byte[] DLen, [In, Out] Byte[] Data);

        //Read the objects' index(0x1400~0x1600) of Rx-PDO.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetRxPDOID(Byte BoardNo, Byte Node, out Byte PDO_Cnt, [In, Out] UInt16[] Id_List, Byte BlockMode);

        //Read the objects' index(0x1800~0x1A00) of Tx-PDO.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetTxPDOID(Byte BoardNo, Byte Node, out Byte PDO_Cnt, [In, Out] UInt16[] Id_List, Byte BlockMode);

        //Set the COB-ID and compile the PDO Mapping of node.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallPDO(Byte BoardNo, Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No, Byte BlockMode);

        //Set the COB-ID and compile the PDO Mapping of node.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_DynamicPDO(Byte BoardNo, Byte Node, UInt16 Cobid, Byte RxTx, Byte Entry, UInt32 EntryData, Byte BlockMode);

        //Remove a specific entry from PDO Mapping.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemovePDO(Byte BoardNo, Byte Node, UInt16 Cobid, Byte Entry, Byte BlockMode);

        //Change the PDO's COB-ID. Only remote CAN node accept this command.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ChangePDOID(Byte BoardNo, UInt16 Old_Cobid, UInt16 New_Cobid, Byte BlockMode);

        //Get the PDO Mapping Information.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetPDOMapInfo(Byte BoardNo, UInt16 Cobid, out UInt16 PDONo, out Byte RxTx, out Byte Tx_Type, out UInt16 Event_Timer, out Byte Entry_Cnt, [In, Out] UInt32[] Map_Data, Byte BlockMode);

        //Regist the PDO and compile the PDO Mapping. The difference between this function and InstallPDO() is the 'Inhibit Time' will not be programed.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallPDO_List(Byte BoardNo, Byte Node, UInt16 Cobid, Byte RxTx, UInt16 PDO_No, Byte Tx_Type, UInt16 Event_Timer, Byte EntryUse, [In, Out] UInt32[] EntryData, Byte BlockMode);

        //Remove a specific entry from PDO Mapping and set the PDO_MAP_COUNT to zero if the entry is PDO_MAP_COUNT.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemovePDO_List(Byte BoardNo, Byte Node, UInt16 Cobid, Byte Entry, Byte BlockMode);

        //Set the PDO entry in use or not.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDOUseEntry(Byte BoardNo, UInt16 Cobid, Byte Entry, Byte BlockMode);

        //Set the PDO transmission type.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDOTxType(Byte BoardNo, UInt16 Cobid, Byte Tx_Type, Byte BlockMode);

        //Set the Event Timer for the PDO transmission type.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDOEventTimer(Byte BoardNo, UInt16 Cobid, UInt16 Timer, Byte BlockMode);

        //Set the Inhibit Time for the PDO transmission type.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_PDOInhibitTime(Byte BoardNo, UInt16 Cobid, UInt16 Time, Byte BlockMode);

        //Set the Sync Id of remote node.Only remote CAN node accept this command.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ChangeSYNCID(Byte BoardNo, Byte Node, UInt16 Cobid, Byte BlockMode);

        //Set the SYNC information to CPM-100 for cyclic SYNC producting function.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SetSYNC_List(Byte BoardNo, Byte Node, UInt16 Cobid, Byte BlockMode);

        //Get the Sync Id of remote node.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetSYNCID(Byte BoardNo, Byte Node, out UInt16 Cobid, Byte BlockMode);

        //Send SYNC messages cyclically
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SendSYNCMsg(Byte BoardNo, UInt16 Cobid, UInt16 Timer, UInt32 Times, Byte BlockMode);

        //Update register buffer of the PDOs which would be packed in the synchronous group.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SyncGroupCycUpdata(Byte BoardNo, Byte RecordNum, Byte CycNum, [In, Out] UInt16[] PDOId, [In, Out] Byte[] GroupData, Byte BlockMode);

        //Send PDOs cyclically and send SYNC with cobid of sync group.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SyncGroupCycSend(Byte BoardNo, UInt32 TotalCycle, UInt32 CycInterval, Byte BlockMode);

        //Clear the registers of sync group.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SyncGroupClear(Byte BoardNo, Byte BlockMode);

        //Get the information about the cyclic send.(If the SYNC not in group, the return values are all zero).
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetCyclicSYNCInfo(Byte BoardNo, [In, Out] UInt16[] Cobid, [In, Out] UInt16[] Timer, [In, Out] UInt32[] Times, Byte BlockMode);

        //Set the EMCY Id of remote node.Only remote CAN node accept this command.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ChangeEMCYID(Byte BoardNo, Byte Node, UInt16 Cobid, Byte BlockMode);

        //Set the EMCY Producer COB-ID to CPM-100.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_SetEMCY_List(Byte BoardNo, Byte Node, UInt16 Cobid, Byte BlockMode);

        //Get the Emcy Id of remote node.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetEMCYID(Byte BoardNo, Byte Node, out UInt16 Cobid, Byte BlockMode);

        //Read the data of an emergency object.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ReadLastEMCY(Byte BoardNo, Byte Node, out Byte IsNew, [In, Out] Byte[] Data, Byte BlockMode);

        //Get the state of the sync group.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetSYNCGroupStopState(out Byte BoardNo, out Byte State);

        //If the node that add to network is found after booting-up, add number of node will record to node and board.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetBootUpNodeAfterAdd(out Byte BoardNo, out Byte Node);

        //If the EMCY data is received from other nodes, the emergency error code will record to the data buffer, and also resord node and board number if this event is not caused by CPF-100 itself.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetEMCYData(out Byte BoardNo, out Byte Node, [In, Out] Byte[] Data);

        //When node guarding or heartbeat error is detected, this function will be called .
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetNMTError(out Byte BoardNo, out Byte Node, out Byte NMTErrMode);
        #endregion

        #region ISR
        //Install of Sync Group ISR (Cyclic SYNC with PDOs)
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallSYNCGroupISR(Byte BoardNo, SYNCISR My_SYNCISR);

        //Remove of Sync Group ISR (Cyclic SYNC with PDOs)
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveSYNCGroupISR(Byte BoardNo);

        //Install of Bootup ISR
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallBootUpISR(Byte BoardNo, BOOTISR My_BOOTISR);

        //Remove of Bootup ISR
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveBootUpISR(Byte BoardNo);

        //Install of Emergency ISR (receive EMCY from node)
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallEMCYISR(Byte BoardNo, EMCYISR My_EMCYISR);

        //Remove of Emergency ISR (receive EMCY from node)
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveEMCYISR(Byte BoardNo);

        //Install Node Guarding/Heartbeat Error ISR (when Node Guarding or Heartbeat Error is detected)
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallNMTErrISR(Byte BoardNo, NMTErrISR My_NMTErrISR);

        //Remove Node Guarding/Heartbeat Error ISR (when node guarding or heartbeat error is detected)
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveNMTErrISR(Byte BoardNo);
        #endregion

        #region Set CPM-100 as SDO/PDO Slave Mode
        //Set the SDO/PDO request from node to CPM-100
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetMasterReadSDOEvent(out Byte BoardNo, out UInt16 Index, out Byte SubIndex);

        //Set the SDO/PDO request from node to CPM-100
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetMasterWriteSDOEvent(out Byte BoardNo, out UInt16 Index, out Byte SubIndex, out Byte WLen, [In, Out] Byte[] WData);

        //Response Node the SDO
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ResponseMasterSDO(Byte BoardNo, Byte ResType, UInt16 Index, Byte SubIndex, Byte Len, [In, Out] Byte[] Data);

        //Set the SDO/PDO request from node to CPM-100
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetMasterRemotePDOEvent(out Byte BoardNo, out UInt16 CobId);

        //Set the SDO/PDO request from node to CPM-100
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_GetMasterRxPDOEvent(out Byte BoardNo, out UInt16 CobId, out Byte WLen, [In, Out] Byte[] WData);

        //Response Node the PDO
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_ResponseMasterPDO(Byte BoardNo, UInt16 CobId, Byte Len, [In, Out] Byte[] Data);
        #endregion

        #region Set CPM-100 as SDO/PDO Slave ISR
        //Install Event ISR for Reading SDO from Remote.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallReadSDOISR(Byte BoardNo, ReadSDOISR My_ReadSDOISR);

        //Remove Event ISR for Reading SDO from Remote.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveReadSDOISR(Byte BoardNo);

        //Install Event ISR for Writing SDO from Remote.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallWriteSDOISR(Byte BoardNo, WriteSDOISR My_WriteSDOISR);

        //Remove Event ISR for Writing SDO from Remote.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveWriteSDOISR(Byte BoardNo);

        //Install Event ISR for Receiving PDO from Remote.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallRxPDOISR(Byte BoardNo, Delegate RxPDOISR);

        //Remove Event ISR for Receiving PDO from Remote.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveRxPDOISR(Byte BoardNo);

        //Install Event ISR for Reading Remote TxPDO.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_InstallRemotePDOISR(Byte BoardNo, Delegate RemotePDOISR);

        //Remove Event ISR for Reading Remote TxPDO.
        [DllImport("CPM100U.dll")]
        public static extern UInt16 CPM100_RemoveRemotePDOISR(Byte BoardNo);
        #endregion

        #region
        /// <summary>
        /// Native callback for a node boot-up found after it was added. It carries no arguments, so
        /// the handler has to call CPM100_GetBootUpNodeAfterAdd to learn the board and node. The
        /// caller must keep a reference to the delegate instance for as long as it stays installed.
        /// The marshaller hands native code a pointer into that instance, and a collected delegate
        /// makes the next callback fail.
        /// </summary>
        public delegate void BOOTISR();

        /// <summary>
        /// Native callback for a received EMCY. It carries no data, so the handler reads the board,
        /// node and error bytes with CPM100_GetEMCYData. Keep the delegate referenced until
        /// CPM100_RemoveEMCYISR has returned.
        /// </summary>
        public delegate void EMCYISR();

        /// <summary>
        /// Native callback for a node guarding or heartbeat failure. The handler calls
        /// CPM100_GetNMTError, and the NMTErrMode it returns is compared with
        /// CPM_Node_Guarding_Event or CPM_Heartbeat_Event. Keep the delegate referenced while it is
        /// installed.
        /// </summary>
        public delegate void NMTErrISR();

        /// <summary>
        /// Native callback for a remote SDO read of the card's object dictionary. The handler
        /// fetches the index and subindex with CPM100_GetMasterReadSDOEvent and then answers
        /// through CPM100_ResponseMasterSDO. Keep the delegate referenced while it is installed.
        /// </summary>
        public delegate void ReadSDOISR();

        /// <summary>
        /// Native callback for a remote request of a TxPDO. CPM100_InstallRemotePDOISR is declared
        /// with a plain Delegate parameter, so the compiler does not check the signature. Pass an
        /// instance of this type so the native side gets a parameterless void function. The handler
        /// reads the COB-ID with CPM100_GetMasterRemotePDOEvent and answers with
        /// CPM100_ResponseMasterPDO.
        /// </summary>
        public delegate void RemotePDOISR();

        /// <summary>
        /// Native callback for a received RxPDO. CPM100_InstallRxPDOISR takes a plain Delegate, so
        /// pass an instance of this type to keep the signature parameterless and void. The handler
        /// reads the COB-ID and data with CPM100_GetMasterRxPDOEvent. Keep the delegate referenced
        /// while it is installed.
        /// </summary>
        public delegate void RxPDOISR();

        /// <summary>
        /// Native callback for the end of a cyclic SYNC group run. The handler calls
        /// CPM100_GetSYNCGroupStopState and compares State with CPM_SYNC_GROUP_COMPLETE or
        /// CPM_SYNC_GROUP_FAIL. Keep the delegate referenced until CPM100_RemoveSYNCGroupISR has
        /// returned.
        /// </summary>
        public delegate void SYNCISR();

        /// <summary>
        /// Native callback for a remote SDO write to the card. The handler reads the index,
        /// subindex, length and data with CPM100_GetMasterWriteSDOEvent and answers through
        /// CPM100_ResponseMasterSDO. Keep the delegate referenced while it is installed.
        /// </summary>
        public delegate void WriteSDOISR();
        #endregion
    }
}
