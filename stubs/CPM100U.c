/* Stand-in for CPM100U.dll, the CPM-100 CANopen master card's driver; not the driver. It simulates
   the boards and plain slave nodes on one CAN bus in memory, keeps what each call sets and computes
   every answer from that; every command completes before its call returns. Settings, read on the
   first call: CPM100_BOARDS, the boards' DIP numbers (default "1,2"); CPM100_NODES, the slave node
   IDs (default "2,3"). stubs/CPM100U.targets builds it into each program's output as CPM100U.dll.so. */
#define _DEFAULT_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

typedef unsigned char u8;
typedef unsigned short u16;
typedef unsigned int u32;
typedef void (*ISR)(void);

/* The result codes of src/CPM100.cs */
enum { NoError = 0, BoardNumberErr = 3, ConfigErr = 5, MasterNotInit = 7, NodeErr = 9, NodeExist = 10,
	AddModeErr = 11, UnknowCmd = 13, CmdReceErr = 14, DataEmpty = 15, Abort = 25, PDOLenErr = 26,
	COBIDErr = 27, PDOInstErr = 28, PDONumErr = 30, PDOSetErr = 31, PDOEntryErr = 32,
	SetCobIdErr = 33, CycFullErr = 34, Timeout = 35, DataLenErr = 36, SyncIdDifferent = 37,
	LoadEDSErr = 50, EDSFormatErr = 51 };
/* Event kinds, one for each callback type; a board's request kind 0 (EV_BOOT) means none pending */
enum { EV_BOOT, EV_EMCY, EV_NMTERR, EV_SYNCGROUP, EV_READSDO, EV_WRITESDO, EV_REMOTEPDO, EV_RXPDO, NKIND };
enum { MAXEV = 32, MAXPDO = 64, MAXCYC = 16, MAXREC = 8 };

/* board: DIP number; id: index or COB-ID; mode: NMTErrMode or SYNC group state */
typedef struct { u8 board, node, mode, sub, len; u16 id; u8 data[255]; } Event;
typedef struct { u16 index; u8 sub; u32 len; u8 *data; } Obj;
typedef struct { u8 plain, state; int nobj; Obj *obj; } Node;
/* fresh: 0 no data yet, 1 read, 2 new */
typedef struct { u16 cobid, no, timer, inhibit; u8 node, rxtx, txtype, use, dlen, fresh; u32 map[8]; u8 data[8]; } PDO;
typedef struct
{
	u8 dip, run, node, baud, mode;
	u32 timeout;
	u8 added[128], addmode[128], watch[128], eds[128];
	u32 devtype[128];
	PDO pdo[MAXPDO];
	int npdo, npoll;
	u16 poll[256];
	u16 cyc_id[8], cyc_timer[8];
	u32 cyc_times[8];
	u16 synclist[128], emcylist[128];
	u8 emcy[128][8], emcyfresh[128];
	u16 grp_sync, grp_id[MAXCYC][MAXREC];
	u8 grp_n[MAXCYC], grp_data[MAXCYC][MAXREC][8];
	int ncyc;
	ISR isr[NKIND];
	volatile int req, ans;  /* the slave side: the request another master sent, and its answer */
	u16 req_id;
	u8 req_sub, res_type, res_len, res_data[255];
} Board;

static Board boards[7];
static int nboards = -1;
static Node nodes[128];
static Event ev[NKIND][MAXEV];
static int nev[NKIND];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static Obj *obj(int n, u16 index, u8 sub, int make)
{
	Node *d = &nodes[n];
	for (int i = 0; i < d->nobj; i++)
		if (d->obj[i].index == index && d->obj[i].sub == sub) return &d->obj[i];
	if (!make) return NULL;
	d->obj = realloc(d->obj, (d->nobj + 1) * sizeof(Obj));
	d->obj[d->nobj] = (Obj){index, sub, 0, NULL};
	return &d->obj[d->nobj++];
}

static void put(int n, u16 index, u8 sub, const u8 *data, u32 len)
{
	Obj *o = obj(n, index, sub, 1);
	o->data = realloc(o->data, len + 1);
	memcpy(o->data, data, len);
	o->len = len;
}

static void put32(int n, u16 index, u8 sub, u32 v, u32 len)
{
	u8 d[4] = {v, v >> 8, v >> 16, v >> 24};
	put(n, index, sub, d, len);
}

static u32 get32(int n, u16 index, u8 sub)
{
	Obj *o = obj(n, index, sub, 0);
	u32 v = 0;
	for (u32 i = 0; o && i < o->len && i < 4; i++) v |= (u32)o->data[i] << 8 * i;
	return v;
}

static Board *owner(int n)
{
	for (int i = 0; i < nboards; i++)
		if (boards[i].run && boards[i].node == n) return &boards[i];
	return NULL;
}

static int on_bus(int n) { return nodes[n].plain || owner(n); }
static int answers(int n) { return on_bus(n) && nodes[n].state != 4; }

/* Stores an event of kind k for board b, then calls b's callback of that kind */
static void post(Board *b, int k, Event e)
{
	e.board = b->dip;
	pthread_mutex_lock(&lock);
	if (nev[k] == MAXEV) memmove(ev[k], ev[k] + 1, --nev[k] * sizeof(Event));
	ev[k][nev[k]++] = e;
	pthread_mutex_unlock(&lock);
	if (b->isr[k]) b->isr[k]();
}

/* Takes the newest unread event of kind k; its board goes to *BoardNo */
static u16 take(int k, Event *e, u8 *BoardNo)
{
	pthread_mutex_lock(&lock);
	int n = nev[k];
	*e = n ? ev[k][--nev[k]] : (Event){0};
	pthread_mutex_unlock(&lock);
	*BoardNo = e->board;
	return n ? NoError : DataEmpty;
}

/* Node n sends its boot-up message: each other running board that added it gets the event */
static void boot(int n)
{
	nodes[n].state = 127;
	for (int i = 0; i < nboards; i++)
		if (boards[i].run && boards[i].added[n] && boards[i].node != n) post(&boards[i], EV_BOOT, (Event){.node = n});
}

/* NMT reset node: what was written is cleared, the defaults come back and the node boots */
static void reset(int n)
{
	Node *d = &nodes[n];
	for (int i = 0; i < d->nobj; i++) free(d->obj[i].data);
	d->nobj = 0;
	put32(n, 0x1005, 0, 0x80, 4);
	put32(n, 0x1014, 0, 0x80 + n, 4);
	boot(n);
}

static void setup(void)
{
	const char *s[2] = {getenv("CPM100_BOARDS"), getenv("CPM100_NODES")}, *def[2] = {"1,2", "2,3"};
	if (nboards >= 0) return;
	nboards = 0;
	for (int k = 0; k < 2; k++)
		for (char *p = (char *)(s[k] ? s[k] : def[k]), *e; *p; p = e)
		{
			long v = strtol(p, &e, 10);
			if (e == p) e++;
			else if (k == 0 && v >= 1 && v <= 7 && nboards < 7) boards[nboards++] = (Board){.dip = v, .timeout = 1000};
			else if (k == 1 && v >= 1 && v <= 127) nodes[v].plain = 1, reset(v);
		}
}

static Board *find(u8 BoardNo)
{
	setup();
	for (int i = 0; i < nboards; i++)
		if (boards[i].dip == BoardNo) return &boards[i];
	return NULL;
}

#define RUN Board *b = find(BoardNo); if (!b) return BoardNumberErr; if (!b->run) return MasterNotInit
#define NODE(n) if ((n) < 1 || (n) > 127) return NodeErr
#define ANSWERS NODE(Node); if (!answers(Node)) return Timeout
#define PDOARG(c) PDO *p = pdo(b, c); if (!p) return COBIDErr
#define GET(k) Event e; u16 rc = take(k, &e, BoardNo)

/* A request to board t's slave side: b waits up to its function timeout for the answer */
static u16 ask(Board *b, Board *t, int k, Event e)
{
	struct timespec s, now;
	t->req_id = e.id;
	t->req_sub = e.sub;
	t->ans = 0;
	t->req = k;
	post(t, k, e);
	clock_gettime(CLOCK_MONOTONIC, &s);
	while (!t->ans)
	{
		clock_gettime(CLOCK_MONOTONIC, &now);
		if ((now.tv_sec - s.tv_sec) * 1000 + (now.tv_nsec - s.tv_nsec) / 1000000 >= b->timeout) break;
		usleep(500);
	}
	t->req = 0;
	return t->ans ? NoError : Timeout;
}

/* One SDO transfer from board b: a write when TData is given, else a read; *RD, *RL: the bytes read,
   or the abort code */
static u16 sdo(Board *b, u8 Node, u16 Index, u8 SubIndex, const u8 *TData, u32 TDLen, const u8 **RD, u32 *RL)
{
	static const u8 no_object[4] = {0, 0, 2, 6}, general[4] = {0, 0, 0, 8};
	Board *t = owner(Node);
	*RD = NULL;
	*RL = 0;
	NODE(Node);
	if (!answers(Node) || t == b) return Timeout;
	if (t)
	{
		Event e = {.id = Index, .sub = SubIndex, .len = !TData ? 0 : TDLen > 255 ? 255 : TDLen};
		if (TData) memcpy(e.data, TData, e.len);
		if (ask(b, t, TData ? EV_WRITESDO : EV_READSDO, e)) return Timeout;
		if (t->res_type) return *RD = general, *RL = 4, Abort;
		if (!TData) *RD = t->res_data, *RL = t->res_len;
		return NoError;
	}
	if (TData) return put(Node, Index, SubIndex, TData, TDLen), NoError;
	Obj *o = obj(Node, Index, SubIndex, 0);
	if (!o) return *RD = no_object, *RL = 4, Abort;
	*RD = o->data;
	*RL = o->len;
	return NoError;
}

static PDO *pdo(Board *b, u16 Cobid)
{
	for (int i = 0; i < b->npdo; i++)
		if (b->pdo[i].cobid == Cobid) return &b->pdo[i];
	return NULL;
}

static u32 bits(const u32 *map, int n)
{
	u32 s = 0;
	while (n-- > 0) s += map[n] & 0xFF;
	return s;
}

/* Node n sends an EMCY: each running board that lists its COB-ID as that node's takes it */
static void emcy(int n, u16 code)
{
	u8 d[8] = {code, code >> 8, 0x11};  /* error code; error register: generic, communication */
	for (int i = 0; i < nboards; i++)
	{
		Board *b = &boards[i];
		if (!b->run || !b->emcylist[n] || b->emcylist[n] != get32(n, 0x1014, 0)) continue;
		memcpy(b->emcy[n], d, 8);
		b->emcyfresh[n] = 2;
		Event e = {.node = n};
		memcpy(e.data, d, 8);
		post(b, EV_EMCY, e);
	}
}

/* The node of RxPDO p receives its data: a board's slave side as an event, a plain node into its
   mapped objects, or with an EMCY when the PDO is shorter than the mapping */
static u16 deliver(Board *b, PDO *p)
{
	Board *t = owner(p->node);
	u32 off = 0, need = bits(p->map, p->use) / 8;
	if (!answers(p->node) || t == b) return Timeout;
	if (t)
	{
		Event e = {.id = p->cobid, .len = p->dlen};
		memcpy(e.data, p->data, 8);
		post(t, EV_RXPDO, e);
		return NoError;
	}
	if (p->dlen < need) return emcy(p->node, 0x8210), NoError;
	for (int i = 0; i < p->use; off += (p->map[i++] & 0xFF) / 8)
		put(p->node, p->map[i] >> 16, p->map[i] >> 8, p->data + off, (p->map[i] & 0xFF) / 8);
	return NoError;
}

/* The node of TxPDO p sends it into the card's buffer: built from its mapped objects, or answered
   by a board's slave side */
static u16 transmit(Board *b, PDO *p)
{
	Board *t = owner(p->node);
	if (!answers(p->node) || t == b) return Timeout;
	if (t)
	{
		if (ask(b, t, EV_REMOTEPDO, (Event){.id = p->cobid})) return Timeout;
		p->dlen = t->res_len > 8 ? 8 : t->res_len;
		memcpy(p->data, t->res_data, p->dlen);
	}
	else
	{
		memset(p->data, 0, 8);
		p->dlen = 0;
		for (int i = 0; i < p->use; i++)
		{
			Obj *o = obj(p->node, p->map[i] >> 16, p->map[i] >> 8, 0);
			u32 k = (p->map[i] & 0xFF) / 8;
			if (o) memcpy(p->data + p->dlen, o->data, o->len < k ? o->len : k);
			p->dlen += k;
		}
	}
	p->fresh = 2;
	return NoError;
}

/* Board b sends a SYNC: the plain nodes that follow that COB-ID send their synchronous TxPDOs */
static void send_sync(Board *b, u16 Cobid)
{
	for (int i = 0; i < b->npdo; i++)
	{
		PDO *p = &b->pdo[i];
		if (p->rxtx && p->txtype <= 240 && !owner(p->node) && get32(p->node, 0x1005, 0) == Cobid) transmit(b, p);
	}
}

/* Checks a node as AddNode's AddMode asks */
static u16 check(Board *b, u8 Node, u8 AddMode)
{
	if (AddMode == 1) return on_bus(Node) ? NoError : Timeout;
	if (AddMode == 2 && !b->eds[Node]) return LoadEDSErr;
	if (!answers(Node)) return Timeout;
	if (AddMode == 2 && (!obj(Node, 0x1000, 0, 0) || get32(Node, 0x1000, 0) != b->devtype[Node])) return CmdReceErr;
	return NoError;
}

static u16 install(u8 BoardNo, u8 Node, u16 Cobid, u8 RxTx, u16 PDO_No, u8 Tx_Type, u16 Event_Timer, u8 EntryUse, const u32 *EntryData)
{
	RUN;
	ANSWERS;
	if (Cobid < 1 || Cobid > 0x7FF) return COBIDErr;
	if (RxTx > 1 || PDO_No < (RxTx ? 0x1800 : 0x1400) || PDO_No > (RxTx ? 0x1803 : 0x1403)) return PDONumErr;
	if (pdo(b, Cobid) || b->npdo == MAXPDO) return PDOInstErr;
	if (EntryUse > 8) return PDOEntryErr;
	if (bits(EntryData, EntryUse) > 64) return PDOSetErr;
	PDO *p = &b->pdo[b->npdo++];
	*p = (PDO){.cobid = Cobid, .no = PDO_No, .timer = Event_Timer, .node = Node, .rxtx = RxTx, .txtype = Tx_Type, .use = EntryUse};
	memcpy(p->map, EntryData, EntryUse * 4);
	return NoError;
}

static u16 unmap(u8 BoardNo, u16 Cobid, u8 Entry, int list)
{
	RUN;
	PDOARG(Cobid);
	if (list && !Entry) return p->use = 0, NoError;
	if (Entry < 1 || Entry > p->use) return PDOEntryErr;
	memmove(p->map + Entry - 1, p->map + Entry, (8 - Entry) * 4);
	p->map[7] = 0;
	p->use--;
	return NoError;
}

static u16 pdowrite(Board *b, u16 Cobid, u8 Offset, u8 DLen, const u8 *Data)
{
	PDO *p = pdo(b, Cobid);
	if (!p || p->rxtx) return COBIDErr;
	if (Offset + DLen > 8) return PDOLenErr;
	memcpy(p->data + Offset, Data, DLen);
	if (Offset + DLen > p->dlen) p->dlen = Offset + DLen;
	p->fresh = 2;
	return deliver(b, p);
}

static u16 remote(u8 BoardNo, u16 Cobid, u8 *DLen, u8 *Data)
{
	RUN;
	PDO *p = pdo(b, Cobid);
	if (!p || !p->rxtx) return COBIDErr;
	u16 rc = transmit(b, p);
	if (!rc && Data) *DLen = p->dlen, memcpy(Data, p->data, p->dlen);
	return rc;
}

/* The card's latest copy of a PDO, polled first when it is in the polling list */
static u16 last(Board *b, u16 Cobid, u8 *IsNew, u8 *DLen, u8 *Data)
{
	PDOARG(Cobid);
	for (int i = 0; i < b->npoll; i++)
		if (b->poll[i] == Cobid) transmit(b, p);
	if (!p->fresh) return DataEmpty;
	*IsNew = p->fresh == 2;
	p->fresh = 1;
	*DLen = p->dlen;
	memcpy(Data, p->data, p->dlen);
	return NoError;
}

static u16 multi(u8 BoardNo, u8 PDOCnt, const u16 *Cobid, u8 *IsNew, u8 *DLen, u8 *Data)
{
	RUN;
	u8 n;
	for (int i = 0; i < PDOCnt; i++)
	{
		u16 rc = last(b, Cobid[i], IsNew ? IsNew + i : &n, DLen + i, Data + 8 * i);
		if (rc) return rc;
	}
	return NoError;
}

static u16 pdoids(u8 BoardNo, u8 Node, u8 *PDO_Cnt, u16 *Id_List, u16 base)
{
	RUN;
	ANSWERS;
	for (int i = 0; i < 4; i++) Id_List[i] = base + i;
	*PDO_Cnt = 4;
	return NoError;
}

/* Writes v (len 4) into, or reads (len 0) one of a node's own COB-ID objects */
static u16 nodeobj(u8 BoardNo, u8 Node, u16 index, u32 v, u32 len, u16 *out)
{
	RUN;
	ANSWERS;
	if (len && (v < 1 || v > 0x7FF)) return SetCobIdErr;
	if (len) put32(Node, index, 0, v, len);
	else *out = get32(Node, index, 0);
	return NoError;
}

static u16 cardlist(u8 BoardNo, u8 Node, u16 Cobid, int emcylist)
{
	RUN;
	NODE(Node);
	if (Cobid < 1 || Cobid > 0x7FF) return SetCobIdErr;
	(emcylist ? b->emcylist : b->synclist)[Node] = Cobid;
	return NoError;
}

static u16 isr(u8 BoardNo, int k, ISR f)
{
	RUN;
	b->isr[k] = f;
	return NoError;
}

static u16 response(u8 BoardNo, int k, u16 id, u8 sub, u8 ResType, u8 Len, const u8 *Data)
{
	RUN;
	if (b->req != k || b->req_id != id || b->req_sub != sub || b->ans) return DataEmpty;
	b->res_type = ResType;
	b->res_len = Len;
	if (Len) memcpy(b->res_data, Data, Len);
	__sync_synchronize();
	b->ans = 1;
	return NoError;
}

u16 CPM100_GetVersion(void) { return 0x0100; }
u16 CPM100_TotalBoard(void) { setup(); return nboards; }

u16 CPM100_GetBoardSwitchNo(u8 BoardCntNo, u8 *BoardNo)
{
	setup();
	if (BoardCntNo >= nboards) return BoardNumberErr;
	*BoardNo = boards[BoardCntNo].dip;
	return NoError;
}

u16 CPM100_GetBoardInf(u8 BoardNo, u32 *dwVID, u32 *dwDID, u32 *dwSVID, u32 *dwSDID, u32 *dwSAuxID, u32 *dwIrqNo)
{
	Board *b = find(BoardNo);
	if (!b) return BoardNumberErr;
	*dwVID = *dwSVID = 0x1234;
	*dwDID = *dwSDID = 0x0100;
	*dwSAuxID = BoardNo;
	*dwIrqNo = 10 + (b - boards);
	return NoError;
}

u16 CPM100_GetCANStatus(u8 BoardNo, u8 *bStatus)
{
	Board *b = find(BoardNo);
	if (!b) return BoardNumberErr;
	*bStatus = b->run;
	return NoError;
}

void CPM100_SetFunctionTimeout(u8 BoardNo, u32 FunTimeout)
{
	Board *b = find(BoardNo);
	if (b) b->timeout = FunTimeout;
}

u16 CPM100_InitMaster(u8 BoardNo, u8 Node, u8 BaudRate, u8 BlockMode)
{
	Board *b = find(BoardNo);
	if (!b) return BoardNumberErr;
	NODE(Node);
	if (BaudRate > 7) return ConfigErr;
	*b = (Board){.dip = BoardNo, .timeout = b->timeout, .run = 1, .node = Node, .baud = BaudRate, .mode = 3};
	pthread_mutex_lock(&lock);
	for (int k = 0, j = 0; k < NKIND; nev[k++] = j, j = 0)
		for (int i = 0; i < nev[k]; i++)
			if (ev[k][i].board != BoardNo) ev[k][j++] = ev[k][i];
	pthread_mutex_unlock(&lock);
	reset(Node);
	return NoError;
}

u16 CPM100_ShutdownMaster(u8 BoardNo)
{
	RUN;
	b->run = 0;
	for (int i = 0; i < nboards; i++)
		for (int m = 1; m <= 2; m++)
			if (boards[i].run && boards[i].watch[b->node] & m) post(&boards[i], EV_NMTERR, (Event){.node = b->node, .mode = m});
	return NoError;
}

u16 CPM100_MasterSendBootupMsg(u8 BoardNo, u8 BlockMode)
{
	RUN;
	boot(b->node);
	return NoError;
}

u16 CPM100_SetMasterMode(u8 BoardNo, u8 Mode, u8 BlockMode)
{
	RUN;
	if (Mode != 2 && Mode != 3) return ConfigErr;
	b->mode = Mode;
	return NoError;
}

u16 CPM100_GetMasterMode(u8 BoardNo, u8 *Mode, u8 BlockMode)
{
	RUN;
	*Mode = b->mode;
	return NoError;
}

u16 CPM100_GetFirmwareVersion(u8 BoardNo, u16 *Fir_Ver, u8 BlockMode)
{
	RUN;
	*Fir_Ver = 0x0100;
	return NoError;
}

u16 CPM100_EDS_Load(u8 BoardNo, u8 Node, const char *FilePath, u16 DelayTime, u16 ResTimeout, u8 BlockMode)
{
	RUN;
	NODE(Node);
	FILE *f = fopen(FilePath, "r");
	char line[512], section[64] = "";
	int info = 0, found = 0;
	if (!f) return LoadEDSErr;
	while (fgets(line, sizeof line, f))
	{
		char *p = line + strspn(line, " \t");
		if (*p == '[') sscanf(p, "[%63[^]]", section), info |= !strcasecmp(section, "DeviceInfo");
		else if (!strcasecmp(section, "1000") && !strncasecmp(p, "DefaultValue", 12) && strchr(p, '='))
			b->devtype[Node] = strtoul(strchr(p, '=') + 1, NULL, 0), found = 1;
	}
	fclose(f);
	if (!info || !found) return EDSFormatErr;
	b->eds[Node] = 1;
	return NoError;
}

u16 CPM100_AddNode(u8 BoardNo, u8 Node, u8 AddMode, u16 DelayTime, u16 ResTimeout, u8 BlockMode)
{
	RUN;
	NODE(Node);
	if (AddMode > 2) return AddModeErr;
	if (b->added[Node]) return NodeExist;
	u16 rc = check(b, Node, AddMode);
	if (rc) return rc;
	b->added[Node] = 1;
	b->addmode[Node] = AddMode;
	return NoError;
}

u16 CPM100_RemoveNode(u8 BoardNo, u8 Node, u8 BlockMode)
{
	RUN;
	NODE(Node);
	if (!b->added[Node]) return NodeErr;
	b->added[Node] = b->watch[Node] = 0;
	return NoError;
}

u16 CPM100_RemoveAndResetNode(u8 BoardNo, u8 Node, u8 BlockMode)
{
	u16 rc = CPM100_RemoveNode(BoardNo, Node, BlockMode);
	if (!rc && on_bus(Node)) reset(Node);
	return rc;
}

u16 CPM100_DelayAndResponseTimeout(u8 BoardNo, u8 Node, u16 DelayTime, u16 ResTimeout, u8 BlockMode)
{
	RUN;
	NODE(Node);
	if (!b->added[Node]) return NodeErr;
	if (b->addmode[Node]) return AddModeErr;
	return check(b, Node, 0);
}

u16 CPM100_ScanNode(u8 BoardNo, u8 S_Node, u8 E_Node, u8 *NodeList, u8 BlockMode)
{
	RUN;
	if (S_Node < 1 || E_Node > 127 || S_Node > E_Node) return NodeErr;
	memset(NodeList, 0, 128);
	for (int n = S_Node; n <= E_Node; n++) NodeList[n] = on_bus(n) && owner(n) != b;
	return NoError;
}

u16 CPM100_GetNodeList(u8 BoardNo, u8 *NodeList, u8 BlockMode)
{
	RUN;
	memcpy(NodeList, b->added, 128);
	return NoError;
}

u16 CPM100_NMTChangeState(u8 BoardNo, u8 Node, u8 State, u8 BlockMode)
{
	RUN;
	NODE(Node);
	if (State != 1 && State != 2 && (State < 0x80 || State > 0x82)) return UnknowCmd;
	if (!on_bus(Node)) return NoError;
	if (State == 0x81) reset(Node);
	else if (State == 0x82) boot(Node);
	else nodes[Node].state = State == 1 ? 5 : State == 2 ? 4 : 127;
	return NoError;
}

u16 CPM100_NMTGetState(u8 BoardNo, u8 Node, u8 *State, u8 BlockMode)
{
	RUN;
	NODE(Node);
	if (!on_bus(Node)) return Timeout;
	*State = nodes[Node].state;
	return NoError;
}

u16 CPM100_NMTGuarding(u8 BoardNo, u8 Node, u16 GuardTime, u8 LiftTime, u8 BlockMode)
{
	RUN;
	ANSWERS;
	put32(Node, 0x100C, 0, GuardTime, 2);
	put32(Node, 0x100D, 0, LiftTime, 1);
	b->watch[Node] = (b->watch[Node] & ~1) | (GuardTime && LiftTime);
	return NoError;
}

u16 CPM100_NMTHeartbeat(u8 BoardNo, u8 Node, u16 ProduceTime, u16 ConsumeTime, u8 BlockMode)
{
	RUN;
	ANSWERS;
	put32(Node, 0x1017, 0, ProduceTime, 2);
	put32(Node, 0x1016, 1, (u32)b->node << 16 | ConsumeTime, 4);
	b->watch[Node] = (b->watch[Node] & ~2) | (ConsumeTime ? 2 : 0);
	if (ConsumeTime && (!ProduceTime || ProduceTime > ConsumeTime)) post(b, EV_NMTERR, (Event){.node = Node, .mode = 2});
	return NoError;
}

u16 CPM100_SDOReadData(u8 BoardNo, u8 Node, u16 Index, u8 SubIndex, u32 *RDLen, u8 *RData, u8 BlockMode)
{
	const u8 *d;
	RUN;
	u16 rc = sdo(b, Node, Index, SubIndex, NULL, 0, &d, RDLen);
	if (d) memcpy(RData, d, *RDLen);
	return rc;
}

u16 CPM100_SDOReadFile(u8 BoardNo, u8 Node, u16 Index, u8 SubIndex, u32 Start, u32 Len, u32 *RDLen, u8 *RData)
{
	const u8 *d;
	u32 n;
	RUN;
	u16 rc = sdo(b, Node, Index, SubIndex, NULL, 0, &d, &n);
	if (rc) Start = 0, Len = n;  /* the abort code */
	else if (Start > n) Start = n;
	*RDLen = n - Start < Len ? n - Start : Len;
	if (d) memcpy(RData, d + Start, *RDLen);
	return rc;
}

u16 CPM100_SDOWriteData(u8 BoardNo, u8 Node, u16 Index, u8 SubIndex, u32 TDLen, u8 *TData, u16 *RDLen, u8 *RData, u8 BlockMode)
{
	const u8 *d;
	u32 n;
	RUN;
	u16 rc = sdo(b, Node, Index, SubIndex, TData, TDLen, &d, &n);
	if (d) memcpy(RData, d, n), *RDLen = n;
	return rc;
}

u16 CPM100_SDOAbortTransmit(u8 BoardNo, u8 Node, u16 Index, u8 SubIndex, u32 TData, u8 BlockMode)
{
	RUN;
	NODE(Node);
	return NoError;
}

u16 CPM100_PDOWrite(u8 BoardNo, u16 Cobid, u8 Offset, u8 DLen, u8 *Data, u8 BlockMode)
{
	RUN;
	return pdowrite(b, Cobid, Offset, DLen, Data);
}

u16 CPM100_PDOWrite_Fast(u8 BoardNo, u16 Cobid, u8 Offset, u8 DLen, u8 *Data)
{
	return CPM100_PDOWrite(BoardNo, Cobid, Offset, DLen, Data, 1);
}

u16 CPM100_PDORemote(u8 BoardNo, u16 Cobid, u8 *DLen, u8 *Data, u8 BlockMode)
{
	return remote(BoardNo, Cobid, DLen, Data);
}

u16 CPM100_PDORemote_Fast(u8 BoardNo, u16 Cobid) { return remote(BoardNo, Cobid, NULL, NULL); }

u16 CPM100_SetPDORemotePolling(u8 BoardNo, u8 PDOCnt, u16 *Cobid, u16 Polling_Time, u8 BlockMode)
{
	RUN;
	for (int i = 0; i < PDOCnt; i++)
	{
		PDO *p = pdo(b, Cobid[i]);
		if (!p || !p->rxtx) return COBIDErr;
	}
	memcpy(b->poll, Cobid, PDOCnt * 2);
	b->npoll = PDOCnt;
	return NoError;
}

u16 CPM100_GetPDOLastData(u8 BoardNo, u16 Cobid, u8 *IsNew, u8 *DLen, u8 *Data, u8 BlockMode)
{
	RUN;
	return last(b, Cobid, IsNew, DLen, Data);
}

u16 CPM100_GetPDOLastData_Fast(u8 BoardNo, u16 Cobid, u8 *DLen, u8 *Data)
{
	u8 IsNew;
	return CPM100_GetPDOLastData(BoardNo, Cobid, &IsNew, DLen, Data, 1);
}

u16 CPM100_GetMultiPDOData(u8 BoardNo, u8 PDOCnt, u16 *Cobid, u8 *IsNew, u8 *DLen, u8 *Data, u8 BlockMode)
{
	return multi(BoardNo, PDOCnt, Cobid, IsNew, DLen, Data);
}

u16 CPM100_GetMultiPDOData_Fast(u8 BoardNo, u8 PDOCnt, u16 *Cobid, u8 *DLen, u8 *Data)
{
	return multi(BoardNo, PDOCnt, Cobid, NULL, DLen, Data);
}

u16 CPM100_GetRxPDOID(u8 BoardNo, u8 Node, u8 *PDO_Cnt, u16 *Id_List, u8 BlockMode) { return pdoids(BoardNo, Node, PDO_Cnt, Id_List, 0x1400); }
u16 CPM100_GetTxPDOID(u8 BoardNo, u8 Node, u8 *PDO_Cnt, u16 *Id_List, u8 BlockMode) { return pdoids(BoardNo, Node, PDO_Cnt, Id_List, 0x1800); }

u16 CPM100_InstallPDO(u8 BoardNo, u8 Node, u16 Cobid, u8 RxTx, u16 PDO_No, u8 BlockMode)
{
	return install(BoardNo, Node, Cobid, RxTx, PDO_No, 255, 0, 0, NULL);
}

u16 CPM100_InstallPDO_List(u8 BoardNo, u8 Node, u16 Cobid, u8 RxTx, u16 PDO_No, u8 Tx_Type, u16 Event_Timer, u8 EntryUse, u32 *EntryData, u8 BlockMode)
{
	return install(BoardNo, Node, Cobid, RxTx, PDO_No, Tx_Type, Event_Timer, EntryUse, EntryData);
}

u16 CPM100_DynamicPDO(u8 BoardNo, u8 Node, u16 Cobid, u8 RxTx, u8 Entry, u32 EntryData, u8 BlockMode)
{
	RUN;
	PDOARG(Cobid);
	u32 map[8];
	if (Entry < 1 || Entry > 8) return PDOEntryErr;
	u8 use = Entry > p->use ? Entry : p->use;
	memcpy(map, p->map, sizeof map);
	map[Entry - 1] = EntryData;
	if (bits(map, use) > 64) return PDOSetErr;
	memcpy(p->map, map, sizeof map);
	p->use = use;
	return NoError;
}

u16 CPM100_RemovePDO(u8 BoardNo, u8 Node, u16 Cobid, u8 Entry, u8 BlockMode) { return unmap(BoardNo, Cobid, Entry, 0); }
u16 CPM100_RemovePDO_List(u8 BoardNo, u8 Node, u16 Cobid, u8 Entry, u8 BlockMode) { return unmap(BoardNo, Cobid, Entry, 1); }

u16 CPM100_ChangePDOID(u8 BoardNo, u16 Old_Cobid, u16 New_Cobid, u8 BlockMode)
{
	RUN;
	PDO *p = pdo(b, Old_Cobid);
	if (!p || New_Cobid < 1 || New_Cobid > 0x7FF) return COBIDErr;
	if (pdo(b, New_Cobid)) return PDOInstErr;
	p->cobid = New_Cobid;
	return NoError;
}

u16 CPM100_GetPDOMapInfo(u8 BoardNo, u16 Cobid, u16 *PDONo, u8 *RxTx, u8 *Tx_Type, u16 *Event_Timer, u8 *Entry_Cnt, u32 *Map_Data, u8 BlockMode)
{
	RUN;
	PDOARG(Cobid);
	*PDONo = p->no;
	*RxTx = p->rxtx;
	*Tx_Type = p->txtype;
	*Event_Timer = p->timer;
	*Entry_Cnt = p->use;
	memcpy(Map_Data, p->map, p->use * 4);
	return NoError;
}

u16 CPM100_PDOUseEntry(u8 BoardNo, u16 Cobid, u8 Entry, u8 BlockMode)
{
	RUN;
	PDOARG(Cobid);
	if (Entry > 8) return PDOEntryErr;
	if (bits(p->map, Entry) > 64) return PDOSetErr;
	p->use = Entry;
	return NoError;
}

/* Sets the PDO's transmission type (what 0), event timer (1) or inhibit time (2) */
static u16 pdoset(u8 BoardNo, u16 Cobid, int what, u16 v)
{
	RUN;
	PDOARG(Cobid);
	if (what == 0) p->txtype = v;
	else if (what == 1) p->timer = v;
	else p->inhibit = v;
	return NoError;
}

u16 CPM100_PDOTxType(u8 BoardNo, u16 Cobid, u8 Tx_Type, u8 BlockMode) { return pdoset(BoardNo, Cobid, 0, Tx_Type); }
u16 CPM100_PDOEventTimer(u8 BoardNo, u16 Cobid, u16 Timer, u8 BlockMode) { return pdoset(BoardNo, Cobid, 1, Timer); }
u16 CPM100_PDOInhibitTime(u8 BoardNo, u16 Cobid, u16 Time, u8 BlockMode) { return pdoset(BoardNo, Cobid, 2, Time); }

u16 CPM100_ChangeSYNCID(u8 BoardNo, u8 Node, u16 Cobid, u8 BlockMode) { return nodeobj(BoardNo, Node, 0x1005, Cobid, 4, NULL); }
u16 CPM100_GetSYNCID(u8 BoardNo, u8 Node, u16 *Cobid, u8 BlockMode) { return nodeobj(BoardNo, Node, 0x1005, 0, 0, Cobid); }
u16 CPM100_SetSYNC_List(u8 BoardNo, u8 Node, u16 Cobid, u8 BlockMode) { return cardlist(BoardNo, Node, Cobid, 0); }
u16 CPM100_ChangeEMCYID(u8 BoardNo, u8 Node, u16 Cobid, u8 BlockMode) { return nodeobj(BoardNo, Node, 0x1014, Cobid, 4, NULL); }
u16 CPM100_GetEMCYID(u8 BoardNo, u8 Node, u16 *Cobid, u8 BlockMode) { return nodeobj(BoardNo, Node, 0x1014, 0, 0, Cobid); }
u16 CPM100_SetEMCY_List(u8 BoardNo, u8 Node, u16 Cobid, u8 BlockMode) { return cardlist(BoardNo, Node, Cobid, 1); }

u16 CPM100_SendSYNCMsg(u8 BoardNo, u16 Cobid, u16 Timer, u32 Times, u8 BlockMode)
{
	RUN;
	int i = 0;
	while (i < 8 && b->cyc_id[i] && b->cyc_id[i] != Cobid) i++;
	if (i == 8) return CycFullErr;
	b->cyc_id[i] = Cobid;
	b->cyc_timer[i] = Timer;
	b->cyc_times[i] = Times;
	send_sync(b, Cobid);
	return NoError;
}

u16 CPM100_GetCyclicSYNCInfo(u8 BoardNo, u16 *Cobid, u16 *Timer, u32 *Times, u8 BlockMode)
{
	RUN;
	memcpy(Cobid, b->cyc_id, sizeof b->cyc_id);
	memcpy(Timer, b->cyc_timer, sizeof b->cyc_timer);
	memcpy(Times, b->cyc_times, sizeof b->cyc_times);
	return NoError;
}

u16 CPM100_SyncGroupCycUpdata(u8 BoardNo, u8 RecordNum, u8 CycNum, u16 *PDOId, u8 *GroupData, u8 BlockMode)
{
	RUN;
	u16 first = b->grp_sync;
	if (RecordNum > MAXREC || CycNum >= MAXCYC) return DataLenErr;
	for (int i = 0; i < RecordNum; i++)
	{
		PDO *p = pdo(b, PDOId[i]);
		if (!p || p->rxtx) return COBIDErr;
		u16 s = b->synclist[p->node] ? b->synclist[p->node] : get32(p->node, 0x1005, 0);
		if (!first) first = s;
		else if (s != first) return SyncIdDifferent;
	}
	b->grp_sync = first;
	b->grp_n[CycNum] = RecordNum;
	memcpy(b->grp_id[CycNum], PDOId, RecordNum * 2);
	memcpy(b->grp_data[CycNum], GroupData, RecordNum * 8);
	if (CycNum >= b->ncyc) b->ncyc = CycNum + 1;
	return NoError;
}

u16 CPM100_SyncGroupCycSend(u8 BoardNo, u32 TotalCycle, u32 CycInterval, u8 BlockMode)
{
	RUN;
	int fail = 0;
	if (!b->ncyc) return DataEmpty;
	for (u32 c = 0; c < TotalCycle; c++)
	{
		int k = c % b->ncyc;
		for (int i = 0; i < b->grp_n[k]; i++) fail |= pdowrite(b, b->grp_id[k][i], 0, 8, b->grp_data[k][i]) != NoError;
		send_sync(b, b->grp_sync);
	}
	post(b, EV_SYNCGROUP, (Event){.mode = fail ? 2 : 1});
	return NoError;
}

u16 CPM100_SyncGroupClear(u8 BoardNo, u8 BlockMode)
{
	RUN;
	b->grp_sync = 0;
	b->ncyc = 0;
	memset(b->grp_n, 0, sizeof b->grp_n);
	return NoError;
}

u16 CPM100_ReadLastEMCY(u8 BoardNo, u8 Node, u8 *IsNew, u8 *Data, u8 BlockMode)
{
	RUN;
	NODE(Node);
	if (!b->emcyfresh[Node]) return DataEmpty;
	*IsNew = b->emcyfresh[Node] == 2;
	b->emcyfresh[Node] = 1;
	memcpy(Data, b->emcy[Node], 8);
	return NoError;
}

u16 CPM100_GetSYNCGroupStopState(u8 *BoardNo, u8 *State) { GET(EV_SYNCGROUP); *State = e.mode; return rc; }

u16 CPM100_GetBootUpNodeAfterAdd(u8 *BoardNo, u8 *Node) { GET(EV_BOOT); *Node = e.node; return rc; }

u16 CPM100_GetEMCYData(u8 *BoardNo, u8 *Node, u8 *Data) { GET(EV_EMCY); *Node = e.node; memcpy(Data, e.data, 8); return rc; }

u16 CPM100_GetNMTError(u8 *BoardNo, u8 *Node, u8 *NMTErrMode) { GET(EV_NMTERR); *Node = e.node; *NMTErrMode = e.mode; return rc; }

u16 CPM100_InstallSYNCGroupISR(u8 BoardNo, ISR My_SYNCISR) { return isr(BoardNo, EV_SYNCGROUP, My_SYNCISR); }
u16 CPM100_RemoveSYNCGroupISR(u8 BoardNo) { return isr(BoardNo, EV_SYNCGROUP, NULL); }
u16 CPM100_InstallBootUpISR(u8 BoardNo, ISR My_BOOTISR) { return isr(BoardNo, EV_BOOT, My_BOOTISR); }
u16 CPM100_RemoveBootUpISR(u8 BoardNo) { return isr(BoardNo, EV_BOOT, NULL); }
u16 CPM100_InstallEMCYISR(u8 BoardNo, ISR My_EMCYISR) { return isr(BoardNo, EV_EMCY, My_EMCYISR); }
u16 CPM100_RemoveEMCYISR(u8 BoardNo) { return isr(BoardNo, EV_EMCY, NULL); }
u16 CPM100_InstallNMTErrISR(u8 BoardNo, ISR My_NMTErrISR) { return isr(BoardNo, EV_NMTERR, My_NMTErrISR); }
u16 CPM100_RemoveNMTErrISR(u8 BoardNo) { return isr(BoardNo, EV_NMTERR, NULL); }

u16 CPM100_GetMasterReadSDOEvent(u8 *BoardNo, u16 *Index, u8 *SubIndex) { GET(EV_READSDO); *Index = e.id; *SubIndex = e.sub; return rc; }

u16 CPM100_GetMasterWriteSDOEvent(u8 *BoardNo, u16 *Index, u8 *SubIndex, u8 *WLen, u8 *WData) { GET(EV_WRITESDO); *Index = e.id; *SubIndex = e.sub; *WLen = e.len; memcpy(WData, e.data, e.len); return rc; }

u16 CPM100_ResponseMasterSDO(u8 BoardNo, u8 ResType, u16 Index, u8 SubIndex, u8 Len, u8 *Data)
{
	Board *b = find(BoardNo);
	int k = b && b->req == EV_WRITESDO ? EV_WRITESDO : EV_READSDO;
	return response(BoardNo, k, Index, SubIndex, ResType, Len, Data);
}

u16 CPM100_GetMasterRemotePDOEvent(u8 *BoardNo, u16 *CobId) { GET(EV_REMOTEPDO); *CobId = e.id; return rc; }

u16 CPM100_GetMasterRxPDOEvent(u8 *BoardNo, u16 *CobId, u8 *WLen, u8 *WData) { GET(EV_RXPDO); *CobId = e.id; *WLen = e.len; memcpy(WData, e.data, e.len); return rc; }

u16 CPM100_ResponseMasterPDO(u8 BoardNo, u16 CobId, u8 Len, u8 *Data)
{
	return response(BoardNo, EV_REMOTEPDO, CobId, 0, 0, Len, Data);
}

u16 CPM100_InstallReadSDOISR(u8 BoardNo, ISR My_ReadSDOISR) { return isr(BoardNo, EV_READSDO, My_ReadSDOISR); }
u16 CPM100_RemoveReadSDOISR(u8 BoardNo) { return isr(BoardNo, EV_READSDO, NULL); }
u16 CPM100_InstallWriteSDOISR(u8 BoardNo, ISR My_WriteSDOISR) { return isr(BoardNo, EV_WRITESDO, My_WriteSDOISR); }
u16 CPM100_RemoveWriteSDOISR(u8 BoardNo) { return isr(BoardNo, EV_WRITESDO, NULL); }
u16 CPM100_InstallRxPDOISR(u8 BoardNo, ISR RxPDOISR) { return isr(BoardNo, EV_RXPDO, RxPDOISR); }
u16 CPM100_RemoveRxPDOISR(u8 BoardNo) { return isr(BoardNo, EV_RXPDO, NULL); }
u16 CPM100_InstallRemotePDOISR(u8 BoardNo, ISR RemotePDOISR) { return isr(BoardNo, EV_REMOTEPDO, RemotePDOISR); }
u16 CPM100_RemoveRemotePDOISR(u8 BoardNo) { return isr(BoardNo, EV_REMOTEPDO, NULL); }
