// Stand-in for OSM-17RA/42RA/88RA step motor controllers (devices that cannot be had here).
// It serves the device end of a serial line as Modbus RTU slaves:
//   OsmSimulator DEVICE_PATH ADDRESS...
// Functions 3, 4, 6 and 16 on the register map in shared/osm-registers.md, exception 01 for other
// functions, no reply to other addresses or to a frame with a wrong CRC. Every register reads back
// what was written; a write to Command starts or ends a simulated motion (see Controller).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;

var port = new SerialPort(args[0], 57600) { ReadTimeout = SerialPort.InfiniteTimeout };
var controllers = args.Skip(1).Select(byte.Parse).ToDictionary(a => a, a => new Controller(a));
port.Open();
Console.WriteLine("OSM simulator listening on {0} at {1}", args[0], string.Join(", ", controllers.Keys));

while (true)
{
    var frame = new List<byte>(Read(port, 2));
    if (frame[1] == 3 || frame[1] == 4 || frame[1] == 6)
    {
        frame.AddRange(Read(port, 6));
    }
    else if (frame[1] == 16)
    {
        frame.AddRange(Read(port, 5));
        frame.AddRange(Read(port, frame[6] + 2));
    }
    else
    {
        frame.AddRange(ReadRest(port));
    }

    if (frame.Count < 4 || Crc(frame, frame.Count - 2) != (frame[^2] | frame[^1] << 8))
    {
        port.DiscardInBuffer();
        continue;
    }
    if (!controllers.TryGetValue(frame[0], out var controller)) continue;

    var reply = controller.Handle(frame.ToArray());
    var crc = Crc(reply, reply.Count);
    reply.Add((byte)crc);
    reply.Add((byte)(crc >> 8));
    port.Write(reply.ToArray(), 0, reply.Count);
}

static byte[] Read(SerialPort port, int count)
{
    var buffer = new byte[count];
    for (var read = 0; read < count;) read += port.Read(buffer, read, count - read);
    return buffer;
}

static List<byte> ReadRest(SerialPort port)
{
    // A frame of an unknown function ends with the silence after it.
    var rest = new List<byte>();
    port.ReadTimeout = 20;
    try
    {
        while (true) rest.Add((byte)port.ReadByte());
    }
    catch (TimeoutException)
    {
    }
    port.ReadTimeout = SerialPort.InfiniteTimeout;
    return rest;
}

static int Crc(IList<byte> data, int length)
{
    var crc = 0xFFFF;
    for (var i = 0; i < length; i++)
    {
        crc ^= data[i];
        for (var bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return crc;
}

/// <summary>
/// One controller. While it moves, Position changes at the Speed register's rate (Direction 0
/// lowers it, 1 raises it) and, for the counted commands, StepsCounter counts down to 0, where
/// the move ends. A sensor move reaches its sensor after SensorDistance steps: it stops there and
/// Inputs reads 61 (IN1), 59 (IN2) or 2 (STEP) until the next command, otherwise 63.
/// </summary>
class Controller
{
    const ushort DirectionRegister = 0x0004, CommandRegister = 0x0005, InputsRegister = 0x0008,
                 SpeedRegister = 0x4001, StepsNumberRegister = 0x8000, PositionRegister = 0x8002,
                 StepsCounterRegister = 0x8004;
    const int SensorDistance = 100, NoSensor = 63;

    readonly byte _address;
    readonly Dictionary<ushort, ushort> _registers = new();
    readonly Stopwatch _clock = Stopwatch.StartNew();
    bool _moving, _counted;
    double _traveled, _limit, _lastTime;
    int _sensorInputs, _startPosition, _sign;

    public Controller(byte address)
    {
        _address = address;
        SetDefaults();
    }

    void SetDefaults()
    {
        _moving = false;
        _registers.Clear();
        _registers[0x0000] = _address;
        _registers[InputsRegister] = NoSensor;
        _registers[13] = 42;
        _registers[SpeedRegister] = 1000;
    }

    public List<byte> Handle(byte[] frame)
    {
        var function = frame[1];
        var start = (ushort)(frame[2] << 8 | frame[3]);
        var value = (ushort)(frame[4] << 8 | frame[5]);
        Update();
        switch (function)
        {
            case 3:
            case 4:
                var reply = new List<byte> { _address, function, (byte)(value * 2) };
                for (var i = 0; i < value; i++)
                {
                    var register = Get((ushort)(start + i));
                    reply.Add((byte)(register >> 8));
                    reply.Add((byte)register);
                }
                return reply;
            case 6:
                Write(start, value);
                return frame.Take(6).ToList();
            case 16:
                for (var i = 0; i < value; i++) Write((ushort)(start + i), (ushort)(frame[7 + i * 2] << 8 | frame[8 + i * 2]));
                return frame.Take(6).ToList();
            default:
                return new List<byte> { _address, (byte)(function | 0x80), 1 };
        }
    }

    ushort Get(ushort register) => _registers.TryGetValue(register, out var value) ? value : (ushort)0;

    uint Get32(ushort register) => (uint)(Get(register) << 16 | Get((ushort)(register + 1)));

    void Set32(ushort register, uint value)
    {
        _registers[register] = (ushort)(value >> 16);
        _registers[(ushort)(register + 1)] = (ushort)value;
    }

    void Write(ushort register, ushort value)
    {
        _registers[register] = value;
        if (register != CommandRegister) return;
        _registers[InputsRegister] = NoSensor;
        Run(value);
    }

    void Run(ushort command)
    {
        switch (command)
        {
            case 0x00: _moving = false; break;
            case 0x01: Start(double.PositiveInfinity, NoSensor, false); break;
            case 0x02: Start(Get32(StepsNumberRegister), NoSensor, true); break;
            case 0x03: Start(double.PositiveInfinity, 2, false); break;
            case 0x09: Start(double.PositiveInfinity, 61, false); break;
            case 0x0A: Start(double.PositiveInfinity, 59, false); break;
            case 0x0C: SetDefaults(); break;
            case 0x0D: Start(Get32(StepsNumberRegister), 61, true); break;
            case 0x0E: Start(Get32(StepsNumberRegister), 59, true); break;
            case 0x10: Start(Get32(StepsNumberRegister), 2, true); break;
        }
    }

    void Start(double limit, int sensorInputs, bool counted)
    {
        _limit = limit;
        _sensorInputs = sensorInputs;
        _counted = counted;
        _traveled = 0;
        _startPosition = (int)Get32(PositionRegister);
        _sign = Get(DirectionRegister) == 0 ? -1 : 1;
        _lastTime = _clock.Elapsed.TotalSeconds;
        _moving = true;
        Update();
    }

    void Update()
    {
        if (!_moving) return;
        var now = _clock.Elapsed.TotalSeconds;
        _traveled += (now - _lastTime) * Get(SpeedRegister);
        _lastTime = now;

        var sensorAt = _sensorInputs == NoSensor ? double.PositiveInfinity : SensorDistance;
        if (_traveled >= Math.Min(_limit, sensorAt))
        {
            _traveled = Math.Min(_limit, sensorAt);
            _moving = false;
            if (sensorAt <= _limit) _registers[InputsRegister] = (ushort)_sensorInputs;
        }

        Set32(PositionRegister, (uint)(_startPosition + _sign * (int)_traveled));
        if (_counted) Set32(StepsCounterRegister, (uint)(_limit - (int)_traveled));
    }
}
