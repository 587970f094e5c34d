/*
 * Stand-in for the native IEC 60870-5-104 library P60870-5-104.dll and for one MEg202 unit behind it
 * (a device: a plain stand-in, not the real library). Built with gcc into a shared object named
 * exactly P60870-5-104.dll, which Mono loads from the folder of CaldaRex.dll.
 *
 * It holds only the entry points that cMEg202.DllWrapper calls. StartDevice reports the connection at
 * once through the connect callback with the address it was given; SendDevCommand reads the 202 frame
 * (address, command, data length, data, checksum; little-endian) and answers through the data callback
 * with a 202 frame computed from the request and the unit's table of peripherals.
 */
#include <stdint.h>
#include <string.h>

#define MAXDEVICES 32

#define cresOK 0
#define cresAlreadyStarted 6
#define cresUnknownParameter 12
#define cres_InvalidObjectID 24
#define cres_DataTooLong 28

#define cparServerPort 2
#define cparTime1 12
#define cparTime2 13
#define cparTime3 14

/* error codes that cMEg202.OnRecvData names */
#define errBadAddr104 (-1110)
#define errNoAnswer202 (-1113)

/* MEgA_Comm.MEgCmd */
#define rADDR104 0x10
#define rxDEVICES 0x11
#define rEXT 0x12

#define UNIT_ADDR104 1202
#define BROADCAST 0xFFFF

typedef struct { uint32_t s_addr; } in_addr4;
typedef struct { uint16_t sin_family; uint16_t sin_port; in_addr4 sin_addr; } sockaddr_in8;

typedef int (*CallBackConnect)(uint32_t StationID, uint32_t MasterID, sockaddr_in8 *Ip, int Connect);
typedef int (*CallBackRecvASDU)(uint32_t StationID, uint32_t MasterID, void *DataASDU);
typedef int (*CallBackRecvData)(uint32_t StationID, uint32_t MasterID, void *Data, int LenOrErr);

typedef struct {
    int used, station, started;
    int port;
    sockaddr_in8 ip;
    CallBackConnect connect;
} device;

static device devices[MAXDEVICES + 1];

/* the unit's peripherals: type, COM, serial number, GPRS channel, three type bytes, extension offset */
typedef struct { uint8_t type, com; uint16_t serial; uint8_t gprs, p5, p6, p7; uint32_t ext; } peripheral;

static const peripheral unit[] = {
    { 1, 1, 1001, 0, 1, 0, 0, 0x010000 },   /* IZP */
    { 2, 2, 2002, 0, 0, 3, 0, 0x012010 },   /* MEg61 */
    { 3, 3, 3003, 1, 5, 5, 10, 0x020000 },  /* MEg40 */
    { 4, 4, 4004, 1, 5, 5, 10, 0x030000 },  /* MEg70 */
};
#define UNITCOUNT ((int)(sizeof(unit) / sizeof(unit[0])))

static uint32_t Create(int station)
{
    for (uint32_t id = 1; id <= MAXDEVICES; id++) {
        if (!devices[id].used) {
            memset(&devices[id], 0, sizeof(device));
            devices[id].used = 1;
            devices[id].station = station;
            return id;
        }
    }
    return 0;
}

static device *Find(uint32_t id)
{
    return (id >= 1 && id <= MAXDEVICES && devices[id].used) ? &devices[id] : 0;
}

/* the peer id reported for a station: the unit that connected to it */
static uint32_t ClientOf(uint32_t stationID) { return 100 + stationID; }

uint32_t CreateMaster(void) { return Create(0); }
uint32_t CreateStation(void) { return Create(1); }

int SetParameter(uint32_t MaStaID, int Param, int Value)
{
    device *d = Find(MaStaID);
    if (!d) return cres_InvalidObjectID;
    switch (Param) {
    case cparServerPort: d->port = Value; return cresOK;
    case cparTime1: case cparTime2: case cparTime3: return cresOK;
    default: return cresUnknownParameter;
    }
}

int StartDevice(uint32_t DeviceID, in_addr4 IpAdresa, CallBackConnect fceConnect, CallBackRecvASDU fceRecvASDU)
{
    (void)fceRecvASDU;
    device *d = Find(DeviceID);
    if (!d) return cres_InvalidObjectID;
    if (d->started) return cresAlreadyStarted;
    d->started = 1;
    d->connect = fceConnect;
    d->ip.sin_family = 2;
    d->ip.sin_port = (uint16_t)(((d->port & 0xFF) << 8) | ((d->port >> 8) & 0xFF));
    d->ip.sin_addr = IpAdresa;
    if (d->connect) {
        if (d->station) d->connect(DeviceID, ClientOf(DeviceID), &d->ip, 1);
        else d->connect(0, DeviceID, &d->ip, 1);
    }
    return cresOK;
}

static void Disconnect(uint32_t id)
{
    device *d = &devices[id];
    if (d->started && d->connect) {
        if (d->station) d->connect(id, ClientOf(id), &d->ip, 0);
        else d->connect(0, id, &d->ip, 0);
    }
    d->used = 0;
}

int DisposeDevice(uint32_t DeviceID)
{
    if (!Find(DeviceID)) return cres_InvalidObjectID;
    Disconnect(DeviceID);
    return cresOK;
}

int DisposeAllDevices(void)
{
    for (uint32_t id = 1; id <= MAXDEVICES; id++)
        if (devices[id].used) Disconnect(id);
    return cresOK;
}

static uint16_t Sum(const uint8_t *b, int n)
{
    uint16_t s = 0;
    for (int i = 0; i < n; i++) s = (uint16_t)(s + b[i]);
    return s;
}

static void Put16(uint8_t *b, uint16_t v) { b[0] = (uint8_t)v; b[1] = (uint8_t)(v >> 8); }

/* the unit's answer to one command: the length of its data, or an error code */
static int Answer(int cmd, const uint8_t *data, int len, uint8_t *out)
{
    switch (cmd) {
    case rADDR104:
        if (len < 1) return errNoAnswer202;
        memset(out, 0, 128);
        out[0] = data[0];
        Put16(out + 96, data[0] == 0 ? UNIT_ADDR104 : 0xFFFF);
        return 128;
    case rxDEVICES: {
        if (len < 2) return errNoAnswer202;
        int start = data[0], count = data[1];
        memset(out, 0, count * 8);
        for (int i = 0; i < count; i++) {
            if (start + i >= UNITCOUNT) continue;
            const peripheral *p = &unit[start + i];
            uint8_t *e = out + i * 8;
            e[0] = p->type; e[1] = p->com; Put16(e + 2, p->serial); e[4] = p->gprs;
            e[5] = p->p5; e[6] = p->p6; e[7] = p->p7;
        }
        return count * 8;
    }
    case rEXT:
        if (len < 2 || data[0] >= UNITCOUNT) return errNoAnswer202;
        out[0] = data[0];
        out[1] = data[1];
        out[2] = (uint8_t)unit[data[0]].ext;
        out[3] = (uint8_t)(unit[data[0]].ext >> 8);
        out[4] = (uint8_t)(unit[data[0]].ext >> 16);
        return 5;
    default:
        return errNoAnswer202;
    }
}

int SendDevCommand(uint32_t StationID, uint32_t MasterID, short CommonAdr, uint32_t InfObjAddr,
                   void *Data, int DataLen, CallBackRecvData fceRecvData)
{
    (void)InfObjAddr;
    device *d = Find(StationID ? StationID : MasterID);
    if (!d || !d->started) return cres_InvalidObjectID;
    if (DataLen > 1024) return cres_DataTooLong;

    const uint8_t *req = (const uint8_t *)Data;
    uint8_t reply[7 + 2048];
    int result;
    if ((uint16_t)CommonAdr != BROADCAST && (uint16_t)CommonAdr != UNIT_ADDR104)
        result = errBadAddr104;
    else if (DataLen < 7 || DataLen != 7 + (req[3] | (req[4] << 8))
             || (req[DataLen - 2] | (req[DataLen - 1] << 8)) != Sum(req, DataLen - 2))
        result = errNoAnswer202;
    else
        result = Answer(req[1] | (req[2] << 8), req + 5, DataLen - 7, reply + 5);

    if (result < 0) {
        fceRecvData(StationID, MasterID, 0, result);
        return cresOK;
    }
    reply[0] = 0;
    reply[1] = req[1];
    reply[2] = req[2];
    Put16(reply + 3, (uint16_t)result);
    Put16(reply + 5 + result, Sum(reply, 5 + result));
    fceRecvData(StationID, MasterID, reply, 7 + result);
    return cresOK;
}
