// Stand-in for ECHONET Lite air conditioners on the home LAN, which can't be had here.
// It answers on UDP 3610 as one node (profile 0x0EF001) holding one object per argument
// EOJ:PRODUCT:SERIAL (EOJ in hex), each with a property table of its own.
// Get -> Get_Res (Get_SNA with PDC 0 for a missing EPC), SetC -> stores and Set_Res, SetI -> stores.
using System.Net;
using System.Net.Sockets;
using System.Text;

const int Port = 3610;
var objects = new Dictionary<uint, Dictionary<byte, byte[]>>();

//------------------------------------------
// 機器オブジェクトとノードプロファイル
//------------------------------------------
var instList = new List<byte> { (byte)args.Length };
foreach (var arg in args)
{
    var part = arg.Split(':');
    uint eoj = Convert.ToUInt32(part[0], 16);
    instList.AddRange(new[] { (byte)(eoj >> 16), (byte)(eoj >> 8), (byte)eoj });
    objects[eoj] = NewUnit(part[1], part[2]);
}
var identification = new byte[17];
identification[0] = 0xFE;
identification[3] = 0x88;
Encoding.ASCII.GetBytes("AIRCONSTUB001").CopyTo(identification, 4);
objects[0x0EF001] = new Dictionary<byte, byte[]> { [0xD6] = instList.ToArray(), [0x83] = identification };

static byte[] Ascii(string text, int size)
{
    var data = new byte[size];
    Encoding.ASCII.GetBytes(text).AsSpan(0, Math.Min(text.Length, size)).CopyTo(data);
    return data;
}

static byte[] Filled(int size, byte value) => Enumerable.Repeat(value, size).ToArray();

static Dictionary<byte, byte[]> NewUnit(string product, string serial)
{
    // 0xF1: four zones of 7 bytes (on, 22℃, flow auto, no on/off timer, recommended timer off),
    // then one floor-heating byte per zone (off).
    var system = new byte[32];
    for (int i = 0; i < 4; i++)
    {
        new byte[] { 0x31, 22, 0x41, 0x30, 0x30, 0x30, 0x30 }.CopyTo(system, i * 7);
        system[28 + i] = 0x40;
    }
    // 0xF2: zones A and C merged into slots 0 and 2 (0x31), every outlet in use (0x32),
    // hot-water link H1-A to zone D (0x04 at 54), the unit serial at 40.
    var initial = new byte[62];
    initial[0] = 0x31;
    for (int i = 1; i <= 4; i++)
    {
        initial[i] = 0x32;
    }
    Ascii(serial, 12).CopyTo(initial, 40);
    initial[54] = 0x04;
    return new Dictionary<byte, byte[]>
    {
        [0x80] = new byte[] { 0x30 },                       // 動作状態 ON
        [0x81] = new byte[] { 0x30 },                       // 設置場所
        [0x86] = new byte[] { 0x00, 0x00, 0x00, 0x88 },     // メーカー異常符号 なし
        [0x88] = new byte[] { 0x42 },                       // 異常発生無
        [0x8A] = new byte[] { 0x00, 0x00, 0x88 },
        [0x8C] = Ascii(product, 12),
        [0x8D] = Ascii(serial, 12),
        [0xB0] = new byte[] { 0x43 },                       // 暖房
        [0xB4] = new byte[] { 0x46 },
        [0xBE] = new byte[] { 0x0A },                       // 外気温 10℃
        [0xF0] = new byte[] { 0x30, 0x30 },                 // 送風 OFF, おでかけ OFF
        [0xF1] = system,
        [0xF2] = initial,
        [0xF3] = Filled(31, 0x30),
        [0xF4] = Filled(72, 0x0F),
        [0xF5] = Filled(72, 0xF0),
        [0xFA] = new byte[] { 20, 21, 22, 23 },             // 測定温度
    };
}

//------------------------------------------
// 受信と応答
//------------------------------------------
using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
udp.JoinMulticastGroup(IPAddress.Parse("224.0.23.0"));
Console.WriteLine("listening on " + Port + ": " + string.Join(" ", args));

while (true)
{
    IPEndPoint from = null;
    byte[] req = udp.Receive(ref from);
    if (req.Length < 12 || req[0] != 0x10 || req[1] != 0x81)
    {
        continue;
    }
    uint deoj = (uint)((req[7] << 16) | (req[8] << 8) | req[9]);
    byte esv = req[10];
    int opc = req[11];
    Console.WriteLine($"{from} esv={esv:X2} deoj={deoj:X6} {Convert.ToHexString(req, 12, req.Length - 12)}");
    if (!objects.TryGetValue(deoj, out var props) || esv < 0x60 || 0x62 < esv)
    {
        continue;   // 居ない機器、扱わないESVには応答しない
    }

    var body = new List<byte>();
    bool missing = false;
    int point = 12;
    int count = 0;
    for (; count < opc && point + 2 <= req.Length; count++)
    {
        byte epc = req[point];
        int pdc = Math.Min(req[point + 1], req.Length - point - 2);
        byte[] edt = req.AsSpan(point + 2, pdc).ToArray();
        point += 2 + pdc;
        body.Add(epc);
        if (esv == 0x62)
        {
            if (props.TryGetValue(epc, out var value))
            {
                body.Add((byte)value.Length);
                body.AddRange(value);
            }
            else
            {
                body.Add(0);
                missing = true;
            }
        }
        else
        {
            props[epc] = edt;
            body.Add(0);
        }
    }

    if (esv == 0x60)
    {
        continue;   // SetI は応答不要
    }
    byte resEsv = (esv == 0x61) ? (byte)0x71 : (byte)(missing ? 0x52 : 0x72);
    var res = new List<byte> { 0x10, 0x81, req[2], req[3], req[7], req[8], req[9], req[4], req[5], req[6], resEsv, (byte)count };
    res.AddRange(body);
    udp.Send(res.ToArray(), res.Count, from);
}
