// Part of the X_Net_Windows stand-in: one connection of XNetPort's protocol (port 2323).
// A request and a reply are each a 2-byte big-endian length and a body; a reply body starts with
// its status byte, 0 for success.

/// <summary>A simulated device: its kind, where it sits (net, station) and its 8-byte ID.</summary>
record Device(byte Type, byte Serial, byte Model, ushort Net, ushort Station, string IdText)
{
    public byte[] Id { get; } = PackId(IdText);

    /// <summary>Groups 3,3,3,4,4 of the ID text: decimal, decimal, decimal, hex, decimal.</summary>
    static byte[] PackId(string id)
    {
        int a = int.Parse(id[..3]), b = int.Parse(id[3..6]), c = int.Parse(id[6..9]);
        int h = Convert.ToInt32(id[9..13], 16), e = int.Parse(id[13..17]);
        return [(byte)(a >> 8), (byte)a, (byte)b, (byte)c, (byte)(h >> 8), (byte)h, (byte)(e >> 8), (byte)e];
    }
}

class StreamObject(byte[] content, byte[] publicInfo)
{
    public byte[] Content { get; } = content;
    public byte[] PublicInfo { get; } = publicInfo;
}

/// <summary>What one (net, station) holds: registers and coils, configuration, stream objects.</summary>
class DeviceMemory
{
    public Dictionary<(byte area, uint addr), ushort> Cells { get; } = new();
    public Dictionary<(byte type, byte port), byte[]> Config { get; } = new();
    public Dictionary<(byte cls, uint no), StreamObject> Objects { get; } = new();
}

class XNetSession(Stream stream)
{
    /// <summary>One device of each XNetDevice kind.</summary>
    static readonly Device[] Devices =
    [
        new(3, 1, 1, 1, 1, "10000300100010001"),    // XD PLC
        new(4, 2, 1, 1, 2, "10000400200010002"),    // XE PLC
        new(5, 1, 1, 1, 3, "10000500100010003"),    // TouchWin
        new(0x14, 1, 1, 2, 1, "10002000100010004"), // 4G box
        new(0x14, 2, 1, 2, 2, "10002000200010005"), // W box
        new(0x14, 3, 1, 2, 3, "10002000300010006"), // A box
        new(0x14, 4, 1, 2, 4, "10002000400010007"), // CO box
    ];

    const byte CoilArea = 2; // XNetCoils.Y; every other area holds registers

    static readonly Dictionary<(ushort net, ushort station), DeviceMemory> Memories = new();

    readonly List<byte> ports = new();

    public void Run()
    {
        byte[] head = new byte[2];
        while (stream.ReadAtLeast(head, 2, false) == 2)
        {
            // The frame keeps its length bytes, so offsets are those XNetPort writes.
            byte[] f = new byte[2 + (head[0] << 8 | head[1])];
            stream.ReadExactly(f, 2, f.Length - 2);
            byte[] reply;
            lock (Memories) reply = Handle(f);
            byte[] frame = [(byte)(reply.Length >> 8), (byte)reply.Length, .. reply];
            // A scan's reply comes as the devices answer: the status first, their IDs a moment later.
            int part = f[2] == 0x09 ? 3 : frame.Length;
            stream.Write(frame, 0, part);
            if (part < frame.Length)
            {
                Thread.Sleep(100);
                stream.Write(frame, part, frame.Length - part);
            }
        }
    }

    byte[] Handle(byte[] f)
    {
        switch (f[2])
        {
            case 0x81:
                if (!ports.Contains(f[3])) ports.Add(f[3]);
                return [0];
            case 0x82:
                return [(byte)(ports.Remove(f[3]) ? 0 : 1)];
            case 0x00:
                return Find(f[3], Devices.FirstOrDefault(d => d.Type == f[4]
                    && (f[5] == 0 || d.Serial == f[5]) && (f[6] == 0 || d.Model == f[6])));
            case 0x07:
                return Find(f[3], ById(f, 4));
            case 0x05:
                return [(byte)(ById(f, 3) != null ? 0 : 0x23)];
            case 0x09:
                return [0, .. Devices.SelectMany(d => d.Id)];
            case 0x01: case 0x02: case 0x03:
                return DeviceFrame(f[2], MemoryOf((ushort)(f[3] << 8 | f[4]), (ushort)(f[5] << 8 | f[6])), f, 7);
            case 0x21: case 0x22: case 0x23:
                Device? device = ById(f, 3);
                return device == null ? [1] : DeviceFrame(f[2] & 0x0F, MemoryOf(device.Net, device.Station), f, 17);
            case 0xFF:
                return [0];
            default:
                return [1];
        }
    }

    static Device? ById(byte[] f, int at) => Devices.FirstOrDefault(d => f.AsSpan(at, 8).SequenceEqual(d.Id));

    static DeviceMemory MemoryOf(ushort net, ushort station)
    {
        if (!Memories.TryGetValue((net, station), out DeviceMemory? memory))
            Memories[(net, station)] = memory = new DeviceMemory();
        return memory;
    }

    /// <summary>Port 0 finds on any port: the reply names the first bound one.</summary>
    byte[] Find(byte port, Device? d)
    {
        if (port != 0 && !ports.Contains(port)) return [2];
        if (d == null) return [3];
        byte found = port != 0 ? port : ports.FirstOrDefault();
        return [0, d.Type, d.Serial, d.Model, (byte)(d.Net >> 8), (byte)d.Net, (byte)(d.Station >> 8), (byte)d.Station, found];
    }

    /// <summary>A frame for a device's memory; f[o] is its command byte.</summary>
    static byte[] DeviceFrame(int kind, DeviceMemory m, byte[] f, int o) => kind switch
    {
        1 => Config(m, f, o),
        2 => Cells(m, f, o),
        _ => Objects(m, f, o),
    };

    static byte[] Config(DeviceMemory m, byte[] f, int o)
    {
        byte type = f[o + 1];
        int data = type == 1 ? o + 3 : o + 2;
        (byte, byte) key = (type, type == 1 ? f[o + 2] : (byte)0);
        if (f[o] == 0x01)
        {
            if (f.Length - data > 4096) return [4];
            m.Config[key] = f[data..];
            return [0];
        }
        return m.Config.TryGetValue(key, out byte[]? config) ? [0, .. config] : [1];
    }

    /// <summary>Registers go two bytes each, low byte first; coils packed LSB first after a start bit.</summary>
    static byte[] Cells(DeviceMemory m, byte[] f, int o)
    {
        byte area = f[o + 1];
        uint addr = (uint)(f[o + 2] << 16 | f[o + 3] << 8 | f[o + 4]);
        int count = f[o + 5] << 8 | f[o + 6];
        bool coils = area == CoilArea;
        if (f[o] == 0x81)
        {
            for (int i = 0; i < count; i++)
            {
                int bit = f[o + 7] + i;
                m.Cells[(area, addr + (uint)i)] = coils
                    ? (ushort)((f[o + 8 + bit / 8] >> (bit % 8)) & 1)
                    : (ushort)(f[o + 7 + 2 * i] | f[o + 8 + 2 * i] << 8);
            }
            return [0];
        }
        byte[] reply = new byte[coils ? 2 + (count + 7) / 8 : 1 + 2 * count];
        for (int i = 0; i < count; i++)
        {
            ushort value = m.Cells.GetValueOrDefault((area, addr + (uint)i));
            if (coils)
            {
                if (value != 0) reply[2 + i / 8] |= (byte)(1 << (i % 8));
            }
            else
            {
                reply[1 + 2 * i] = (byte)value;
                reply[2 + 2 * i] = (byte)(value >> 8);
            }
        }
        return reply;
    }

    static byte[] Objects(DeviceMemory m, byte[] f, int o)
    {
        (byte, uint) key = (f[o + 1], (uint)(f[o + 2] << 16 | f[o + 3] << 8 | f[o + 4]));
        m.Objects.TryGetValue(key, out StreamObject? so);
        switch (f[o])
        {
            case 0x02:
                m.Objects[key] = new StreamObject(new byte[Int32(f, o + 9)], f[(o + 17)..(o + 49)]);
                return [0];
            case 0x01:
                if (so == null) return [3];
                int length = so.Content.Length;
                return [0, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length, .. so.PublicInfo];
            case 0x14:
            case 0x13:
                int offset = Int32(f, o + 5), count = Int32(f, o + 9);
                if (so == null || offset + count > so.Content.Length) return [1];
                if (f[o] == 0x13) return [0, .. so.Content.AsSpan(offset, count)];
                Array.Copy(f, o + 13, so.Content, offset, count);
                return [0];
            default:
                return [1];
        }
    }

    static int Int32(byte[] f, int at) => f[at] << 24 | f[at + 1] << 16 | f[at + 2] << 8 | f[at + 3];
}
