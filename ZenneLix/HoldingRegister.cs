namespace ZenneLix
{
	/// <summary>
	/// Register view whose reads use the Modbus read holding registers request; writes are
	/// inherited from Register.
	/// </summary>
	internal class HoldingRegister : Register
	{
		internal HoldingRegister(NModbusAdapter nModbus)
			: base(nModbus)
		{
		}

		/// <summary>
		/// Read a Byte value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>Byte type value</returns>
		/// <exception cref="Exceptions.ConnectionException"/>
		/// <exception cref="Exceptions.DeviceIsNotRespondingException"/>
		/// <exception cref="Exceptions.RegisterReadingException"/> 
		public override byte ReadByte(byte slaveAddress, ushort registerAddress)
		{
			// Keeps only the low 8 bits of the register, so 0x0102 reads as 2.
			return NModbus.ReadByte_HoldingRegisters(slaveAddress, registerAddress);
		}

		/// <summary>
		/// Read a SByte value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>SByte type value</returns>
		/// <exception cref="Exceptions.ConnectionException"/>
		/// <exception cref="Exceptions.DeviceIsNotRespondingException"/>
		/// <exception cref="Exceptions.RegisterReadingException"/> 
		public override sbyte ReadSByte(byte slaveAddress, ushort registerAddress)
		{
			// Interprets the register's bit pattern as signed, so a register holding 255 reads as
			// -1.
			return NModbus.ReadSByte_HoldingRegisters(slaveAddress, registerAddress);
		}

		/// <summary>
		/// Read a UInt16 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>UInt16 type value</returns>
		/// <exception cref="Exceptions.ConnectionException"/>
		/// <exception cref="Exceptions.DeviceIsNotRespondingException"/>
		/// <exception cref="Exceptions.RegisterReadingException"/> 
		public override ushort ReadUInt16(byte slaveAddress, ushort registerAddress)
		{
			return NModbus.ReadUInt16_HoldingRegisters(slaveAddress, registerAddress);
		}

		/// <summary>
		/// Read a Int16 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>Int16 type value</returns>
		/// <exception cref="Exceptions.ConnectionException"/>
		/// <exception cref="Exceptions.DeviceIsNotRespondingException"/>
		/// <exception cref="Exceptions.RegisterReadingException"/> 
		public override short ReadInt16(byte slaveAddress, ushort registerAddress)
		{
			return NModbus.ReadInt16_HoldingRegisters(slaveAddress, registerAddress);
		}

		/// <summary>
		/// Read a UInt32 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>UInt32 type value</returns>
		/// <exception cref="Exceptions.ConnectionException"/>
		/// <exception cref="Exceptions.DeviceIsNotRespondingException"/>
		/// <exception cref="Exceptions.RegisterReadingException"/> 
		public override uint ReadUInt32(byte slaveAddress, ushort registerAddress)
		{
			// Reads two registers, with the first taken as the high 16 bits; a 32-bit value must
			// be written with the same order.
			return NModbus.ReadUInt32_HoldingRegisters(slaveAddress, registerAddress);
		}

		/// <summary>
		/// Read a Int32 value from device.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the register</param>
		/// <returns>Int32 type value</returns>
		/// <exception cref="Exceptions.ConnectionException"/>
		/// <exception cref="Exceptions.DeviceIsNotRespondingException"/>
		/// <exception cref="Exceptions.RegisterReadingException"/> 
		public override int ReadInt32(byte slaveAddress, ushort registerAddress)
		{
			// Same two-register, high-word-first layout as ReadUInt32, read as a signed value.
			return NModbus.ReadInt32_HoldingRegisters(slaveAddress, registerAddress);
		}
	}
}
