// Part of the X_Net_Windows stand-in: one connection of ModbusPort's gateway protocol (port 2322).
// Every field is little-endian. A request is version 1, transaction (2), function (2), body
// length (2) and the body; a reply is the version, the request's transaction and function,
// status (2), payload length (2) and the payload. Links reach simulated controllers only.

/// <summary>A simulated controller's memory: one byte per address in each area.</summary>
class Controller
{
    readonly Dictionary<(string area, int sub, long addr), byte> bytes = new();

    public byte[] Read(string area, int sub, long addr, int count)
    {
        byte[] data = new byte[count];
        for (int i = 0; i < count; i++)
            data[i] = bytes.GetValueOrDefault((area, sub, addr + i));
        return data;
    }

    public void Write(string area, int sub, long addr, byte[] source, int at, int count)
    {
        for (int i = 0; i < count; i++)
            bytes[(area, sub, addr + i)] = source[at + i];
    }
}

class ModbusSession(Stream stream)
{
    const int LinkNotOpen = 1, UnknownFunction = 2;
    static readonly byte[] GatewayVersion = [1, 0, 0, 0];
    static readonly byte[] ControllerVersion = "XD V1.0"u8.ToArray();

    /// <summary>Keyed by (IP, port, station) or (serial port, station); kept while the server runs.</summary>
    static readonly Dictionary<string, Controller> Controllers = new();

    /// <summary>This connection's open links: (1, link number) for TCP, (2 or 3, port) for RTU or ASCII.</summary>
    readonly Dictionary<(int type, int id), Controller> links = new();
    int nextLink = 1;

    public void Run()
    {
        byte[] head = new byte[7];
        while (stream.ReadAtLeast(head, head.Length, false) == head.Length)
        {
            byte[] body = new byte[U16(head, 5)];
            stream.ReadExactly(body);
            (int status, byte[] payload) reply;
            lock (Controllers) reply = Handle(U16(head, 3), body);
            stream.Write([head[0], head[1], head[2], head[3], head[4], (byte)reply.status, (byte)(reply.status >> 8),
                (byte)reply.payload.Length, (byte)(reply.payload.Length >> 8), .. reply.payload]);
        }
    }

    (int, byte[]) Handle(int function, byte[] b)
    {
        switch (function)
        {
            case 1: return (0, GatewayVersion);
            case 2:
                Console.WriteLine($"Error code: {U16(b, 0)}");
                return (0, []);
            case 256:
                int link = nextLink++;
                links[(1, link)] = ControllerAt($"{b[0]}.{b[1]}.{b[2]}.{b[3]}:{U16(b, 4)} station {b[6]}");
                return (0, [(byte)link, (byte)(link >> 8)]);
            case 259: case 294:
                links[(function == 259 ? 2 : 3, b[0])] = ControllerAt($"serial {b[0]} station {b[7]}");
                return (0, []);
            case 257: return (links.Remove((1, U16(b, 0))) ? 0 : LinkNotOpen, []);
            case 260: return (links.Remove((2, b[0])) ? 0 : LinkNotOpen, []);
            case 295: return (links.Remove((3, b[0])) ? 0 : LinkNotOpen, []);
            case 258: return (links.ContainsKey((1, U16(b, 0))) ? 0 : LinkNotOpen, []);
            case 261: return (links.ContainsKey((2, b[0])) ? 0 : LinkNotOpen, []);
            case 296: return (links.ContainsKey((3, b[0])) ? 0 : LinkNotOpen, []);
        }
        // The other functions name their link first: its type, then its number or its port.
        int type = b[0];
        if (!links.TryGetValue((type, type == 1 ? U16(b, 1) : b[1]), out Controller? c))
            return (LinkNotOpen, []);
        return Data(function, c, b, type == 1 ? 3 : 2);
    }

    /// <summary>Coils take a byte each; registers two bytes each, as the caller gave them.</summary>
    static (int, byte[]) Data(int function, Controller c, byte[] b, int a)
    {
        switch (function)
        {
            case 262: case 263: return Read(c, "coil", 0, U16(b, a), U16(b, a + 2));
            case 264: case 265: return Read(c, "reg", 0, 2L * U16(b, a), 2 * U16(b, a + 2));
            case 272: c.Write("coil", 0, U16(b, a), b, a + 2, 1); break;
            case 274: c.Write("coil", 0, U16(b, a), b, a + 4, U16(b, a + 2)); break;
            case 273: c.Write("reg", 0, 2L * U16(b, a), b, a + 2, 2); break;
            case 275: c.Write("reg", 0, 2L * U16(b, a), b, a + 4, 2 * U16(b, a + 2)); break;
            case 277: return Read(c, "file", U16(b, a), 2L * U16(b, a + 2), 2 * U16(b, a + 4));
            case 278: c.Write("file", U16(b, a), 2L * U16(b, a + 2), b, a + 6, 2 * U16(b, a + 4)); break;
            case 279:
                byte[] reg = c.Read("reg", 0, 2L * I32(b, a), 2);
                int and = U16(b, a + 4), value = (U16(reg, 0) & and) | (U16(b, a + 6) & ~and);
                c.Write("reg", 0, 2L * I32(b, a), [(byte)value, (byte)(value >> 8)], 0, 2);
                break;
            case 280:
                c.Write("reg", 0, 2L * I32(b, a + 6), b, a + 12, 2 * U16(b, a + 10));
                return Read(c, "reg", 0, 2L * I32(b, a), 2 * U16(b, a + 4));
            case 281: return Read(c, "extended coil", U16(b, a + 6), I32(b, a), U16(b, a + 4));
            case 288: c.Write("extended coil", U16(b, a + 6), I32(b, a), b, a + 8, U16(b, a + 4)); break;
            case 289: return Read(c, "extended reg", U16(b, a + 6), 2L * I32(b, a), 2 * U16(b, a + 4));
            case 290: c.Write("extended reg", U16(b, a + 6), 2L * I32(b, a), b, a + 8, 2 * U16(b, a + 4)); break;
            case 291: return (0, ControllerVersion);
            case 292: return Read(c, "config", 0, I32(b, a), U16(b, a + 4));
            case 293: c.Write("config", 0, I32(b, a), b, a + 6, U16(b, a + 4)); break;
            default: return (UnknownFunction, []);
        }
        return (0, []);
    }

    static Controller ControllerAt(string key)
    {
        if (!Controllers.TryGetValue(key, out Controller? c))
            Controllers[key] = c = new Controller();
        return c;
    }

    /// <summary>A read's payload: the byte count of the data, then the data.</summary>
    static (int, byte[]) Read(Controller c, string area, int sub, long addr, int count) =>
        (0, [(byte)count, (byte)(count >> 8), .. c.Read(area, sub, addr, count)]);

    static int U16(byte[] b, int at) => b[at] | b[at + 1] << 8;

    static int I32(byte[] b, int at) => b[at] | b[at + 1] << 8 | b[at + 2] << 16 | b[at + 3] << 24;
}
