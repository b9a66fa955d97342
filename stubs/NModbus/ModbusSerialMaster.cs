// Stand-in for the NModbus library (not served by the package registry here): a small Modbus RTU
// master with only the members that ZenneLix's NModbusAdapter calls.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Modbus.Device
{
    public interface IModbusSerialMaster
    {
        ModbusSerialTransport Transport { get; }
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// Timeouts are the serial port's own; Retries counts the repeats after a failed exchange.
    /// </summary>
    public class ModbusSerialTransport
    {
        private readonly SerialPort _serialPort;

        internal ModbusSerialTransport(SerialPort serialPort)
        {
            _serialPort = serialPort;
        }

        public int ReadTimeout
        {
            get { return _serialPort.ReadTimeout; }
            set { _serialPort.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _serialPort.WriteTimeout; }
            set { _serialPort.WriteTimeout = value; }
        }

        /// <summary>
        /// Starts at 0 in this stub, so a failed exchange is not repeated until Retries is set.
        /// NModbus starts Retries at 3 and WaitToRetryMilliseconds at 250, not 0.
        /// </summary>
        public int Retries { get; set; }

        public int WaitToRetryMilliseconds { get; set; }
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private readonly SerialPort _serialPort;

        public ModbusSerialTransport Transport { get; private set; }

        private ModbusSerialMaster(SerialPort serialPort)
        {
            _serialPort = serialPort;
            Transport = new ModbusSerialTransport(serialPort);
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        /// <summary>
        /// This stub does not check numberOfPoints. NModbus throws ArgumentException for 0 or for
        /// more than 125 registers.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, 3, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, 4, startAddress, numberOfPoints);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Exchange(new[] { slaveAddress, (byte)6, Hi(registerAddress), Lo(registerAddress), Hi(value), Lo(value) }, 4);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var request = new byte[7 + data.Length * 2];
            request[0] = slaveAddress;
            request[1] = 16;
            request[2] = Hi(startAddress);
            request[3] = Lo(startAddress);
            request[5] = (byte)data.Length;
            request[6] = (byte)(data.Length * 2);
            for (var i = 0; i < data.Length; i++)
            {
                request[7 + i * 2] = Hi(data[i]);
                request[8 + i * 2] = Lo(data[i]);
            }
            Exchange(request, 4);
        }

        private ushort[] ReadRegisters(byte slaveAddress, byte function, ushort startAddress, ushort numberOfPoints)
        {
            var reply = Exchange(new[] { slaveAddress, function, Hi(startAddress), Lo(startAddress), Hi(numberOfPoints), Lo(numberOfPoints) },
                                 1 + numberOfPoints * 2);
            var registers = new ushort[numberOfPoints];
            for (var i = 0; i < numberOfPoints; i++)
            {
                registers[i] = (ushort)((reply[3 + i * 2] << 8) | reply[4 + i * 2]);
            }
            return registers;
        }

        /// <summary>
        /// Sends the request with its CRC and returns the whole reply frame, whose data after the
        /// address and function is dataLength bytes long. A timeout or a damaged reply is tried
        /// again Retries times; an exception reply is thrown at once.
        /// </summary>
        private byte[] Exchange(byte[] request, int dataLength)
        {
            var frame = new byte[request.Length + 2];
            Array.Copy(request, frame, request.Length);
            var crc = Crc16(request, request.Length);
            frame[request.Length] = Lo(crc);
            frame[request.Length + 1] = Hi(crc);

            // One exchange at a time on the line, whichever thread asks.
            lock (_serialPort)
            {
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        _serialPort.DiscardInBuffer();
                        _serialPort.Write(frame, 0, frame.Length);
                        return ReadReply(request[0], request[1], dataLength);
                    }
                    catch (Exception ex) when (ex is TimeoutException || ex is InvalidDataException)
                    {
                        if (attempt >= Transport.Retries) throw;
                        Thread.Sleep(Transport.WaitToRetryMilliseconds);
                    }
                }
            }
        }

        private byte[] ReadReply(byte slaveAddress, byte function, int dataLength)
        {
            var head = ReadBytes(2);
            var isException = head[1] == (function | 0x80);
            var reply = new byte[4 + (isException ? 1 : dataLength)];
            Array.Copy(head, reply, 2);
            Array.Copy(ReadBytes(reply.Length - 2), 0, reply, 2, reply.Length - 2);

            var crc = Crc16(reply, reply.Length - 2);
            if (reply[reply.Length - 2] != Lo(crc) || reply[reply.Length - 1] != Hi(crc))
                throw new InvalidDataException("Modbus reply with a wrong CRC");
            if (head[0] != slaveAddress || !isException && head[1] != function)
                throw new InvalidDataException("Modbus reply from another slave or function");
            if (isException)
                throw new IOException(string.Format("Slave {0} answered function {1} with exception code {2}", slaveAddress, function, reply[2]));
            return reply;
        }

        private byte[] ReadBytes(int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count; )
            {
                read += _serialPort.Read(buffer, read, count - read);
            }
            return buffer;
        }

        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        private static byte Hi(ushort value)
        {
            return (byte)(value >> 8);
        }

        private static byte Lo(ushort value)
        {
            return (byte)value;
        }
    }
}
