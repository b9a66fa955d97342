namespace ZenneLix
{
	/// <summary>
	/// Register view whose reads use the Modbus read input registers request; the inherited writes
	/// still go to holding registers.
	/// </summary>
	internal class InputRegister : Register
	{
		internal InputRegister(NModbusAdapter nModbus)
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
			// Only the low 8 bits of the input register are returned.
			return NModbus.ReadByte_InputRegisters(slaveAddress, registerAddress);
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
			// The low 8 bits are read as signed, so 255 gives -1.
			return NModbus.ReadSByte_InputRegisters(slaveAddress, registerAddress);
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
			return NModbus.ReadUInt16_InputRegisters(slaveAddress, registerAddress);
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
			return NModbus.ReadInt16_InputRegisters(slaveAddress, registerAddress);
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
			// Two consecutive input registers are read, with the first taken as the high 16 bits.
			return NModbus.ReadUInt32_InputRegisters(slaveAddress, registerAddress);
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
			// Same two-register layout as ReadUInt32, read as a signed value.
			return NModbus.ReadInt32_InputRegisters(slaveAddress, registerAddress);
		}
	}
}
