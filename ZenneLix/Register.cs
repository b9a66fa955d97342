using System;
using ZenneLix.Exceptions;

namespace ZenneLix
{
	/// <summary>
	/// Base for register views; writes are shared here and always go to holding registers, while
	/// each subclass supplies its own reads.
	/// </summary>
	abstract public class Register
	{
		/// <summary>
		/// Set once by the constructor to the adapter owned by the driver; every call goes through
		/// it.
		/// </summary>
		internal NModbusAdapter NModbus;

		internal Register(NModbusAdapter nModbus)
		{
			NModbus = nModbus;
		}

		/// <summary>
		/// Write a Byte value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Ubyte type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public virtual void WriteByte(Byte slaveAddress, UInt16 registerAddress, Byte value)
		{
			// The byte is sent as one 16-bit register, so the high byte on the device becomes
			// zero.
			NModbus.WriteByte(slaveAddress, registerAddress, value);
		}

		/// <summary>
		/// Read a Byte value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>Byte type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		abstract public Byte ReadByte(Byte slaveAddress, UInt16 registerAddress);

		/// <summary>
		/// Write an SByte value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave device address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Ubyte type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public virtual void WriteSByte(Byte slaveAddress, UInt16 registerAddress, SByte value)
		{
			// The signed byte is stored in one 16-bit register after conversion to its unsigned
			// bit pattern.
			NModbus.WriteSByte(slaveAddress, registerAddress, value);
		}

		/// <summary>
		/// Read a SByte value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>SByte type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		abstract public SByte ReadSByte(Byte slaveAddress, UInt16 registerAddress);

		/// <summary>
		/// Write an UInt16 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">UInt16 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public virtual void WriteUInt16(Byte slaveAddress, UInt16 registerAddress, UInt16 value)
		{
			// Writes exactly one register at registerAddress.
			NModbus.WriteUInt16(slaveAddress, registerAddress, value);
		}

		/// <summary>
		/// Read a UInt16 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>UInt16 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		abstract public UInt16 ReadUInt16(Byte slaveAddress, UInt16 registerAddress);

		/// <summary>
		/// Write an Int16 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave device address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Int16 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public virtual void WriteInt16(Byte slaveAddress, UInt16 registerAddress, Int16 value)
		{
			// Sent as the two's complement bit pattern of the value, so -1 is written as 65535.
			NModbus.WriteInt16(slaveAddress, registerAddress, value);
		}

		/// <summary>
		/// Read a Int16 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>Int16 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		abstract public Int16 ReadInt16(Byte slaveAddress, UInt16 registerAddress);

		/// <summary>
		/// Write an UInt32 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">UInt32 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public virtual void WriteUInt32(Byte slaveAddress, UInt16 registerAddress, UInt32 value)
		{
			// Uses two consecutive registers: registerAddress gets the high 16 bits and
			// registerAddress + 1 the low 16 bits.
			NModbus.WriteUInt32(slaveAddress, registerAddress, value);
		}

		/// <summary>
		/// Read a UInt32 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>UInt32 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		abstract public UInt32 ReadUInt32(Byte slaveAddress, UInt16 registerAddress);

		/// <summary>
		/// Write an Int32 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave device address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Int32 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public virtual void WriteInt32(Byte slaveAddress, UInt16 registerAddress, Int32 value)
		{
			// Written as two registers in the same high-then-low order as WriteUInt32, using the
			// value's two's complement bits.
			NModbus.WriteInt32(slaveAddress, registerAddress, value);
		}

		/// <summary>
		/// Read a Int32 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>Int32 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		abstract public Int32 ReadInt32(Byte slaveAddress, UInt16 registerAddress);
	}
}
