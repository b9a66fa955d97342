using System;

namespace ZenneLix
{
	/// <summary>
	/// Conversions between signed values and 16-bit register bit patterns, done by going through
	/// binary strings.
	/// </summary>
	internal static class ByteOperations
	{
		/// <summary>
		/// Convert SByte to UInt16
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns> Value with UInt16 type</returns>
		public static UInt16 SByteToUInt16(SByte value)
		{
			var orderValue = Convert.ToString(value, 2); // номера двоичных бит начинаются справа (от младшего к старшему)
			// A negative sbyte becomes a 16-bit binary string, so -1 gives 65535, not 255.
			return Convert.ToUInt16(orderValue, 2);	// -> беззнаковый байт
		}

		/// <summary>
		/// Convert UInt16 to SByte
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns> Value with SByte type</returns>
		public static SByte UInt16ToSByte(UInt16 value)
		{
			var orderValue = Convert.ToString(value, 2); // номера двоичных бит начинаются справа (от младшего к старшему)
			// Above 127, only the last 8 bits are kept, so 255 becomes "11111111" and reads as -1;
			// values up to 127 stay unchanged.
			if (value > sbyte.MaxValue) orderValue = orderValue.Substring(orderValue.Length - 8); // не більший 8 бітів -> 1 байт
			return Convert.ToSByte(orderValue, 2);
		}

		/// <summary>
		/// Convert Int16 to UInt16
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns> Value with UInt16 type</returns>
		public static UInt16 Int16ToUInt16(Int16 value)
		{
			var orderValue = Convert.ToString(value, 2); // номера двоичных бит начинаются справа (от младшего к старшему)
			// Example: -1 gives sixteen 1 bits, which is 65535.
			return Convert.ToUInt16(orderValue, 2);	// беззнаковый байт
		}

		/// <summary>
		/// Convert UInt16 to Int16
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns> Value with Int16 type</returns>
		public static Int16 UInt16ToInt16(UInt16 value)
		{
			var orderValue = Convert.ToString(value, 2); // номера двоичных бит начинаются справа (от младшего к старшему)
			// A 16-character string with the top bit set is read as negative, so 65535 becomes -1.
			return Convert.ToInt16(orderValue, 2);
		}

		/// <summary>
		///Convert 2 UInt16 registers to UInt32.
		/// </summary>
		/// <param name="registers">Value to convert</param>
		/// <returns> Value with UInt32 type</returns>
		public static UInt32 TwoRegisterToUInt32(UInt16[] registers)
		{
			// registers[0] is the high word; for example 2 and 3 give 2 * 65536 + 3 = 131075.
			return Convert.ToUInt32(((uint)registers[0] * (1 << 16)) + registers[1]);
		}

		/// <summary>
		/// Convert UInt32 to 2 UInt16 registers.
		/// Array[index: 0][UInt16] = Most significant bits
		/// Array[index: 1][UInt16] = Least significant bits
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns>Array of 2 UInt16 registers</returns>
		public static UInt16[] UInt32ToTwoRegister(UInt32 value)
		{
			// 32 розрядне число записане в два 16 розрядних регістра (байти відправляються з старшого до молодшого)
			// лише молодший байт -> Holding_Register[AddressN + 1]
			// Holding_Register[AddressN] -> записати старший байт, якщо він існує.
			var holdingRegisters = new UInt16[2];
			// Both branches give the same result for values up to 65535; for example 65536 becomes
			// 1 and 0.
			if (value > UInt16.MaxValue)							// більший ніж два байти?
			{
				holdingRegisters[0] = (UInt16)(value / 65536);	// старший час
				holdingRegisters[1] = (UInt16)(value % 65536);	// младший час
			}
			else
			{
				holdingRegisters[0] = 0;						// старший час
				holdingRegisters[1] = (UInt16)value;			// младший час
			}
			return holdingRegisters;
		}

		/// <summary>
		/// Convert 2 UInt16 registers to Int32.
		/// </summary>
		/// <param name="registers">Array of 2 UInt16 registers</param>
		/// <returns> Value with Int32 type</returns>
		public static Int32 TwoRegisterToInt32(UInt16[] registers)
		{
			var converted = TwoRegisterToUInt32(registers);
			// A 32-bit pattern with the top bit set is read back as negative, so 4294967295 gives
			// -1.
			var orderValue = Convert.ToString(converted, 2);
			return Convert.ToInt32(orderValue, 2);
		}

		/// <summary>
		/// Convert Int32 to 2 UInt16 registers.
		/// Array[index: 0][UInt16] = Most significant bits
		/// Array[index: 1][UInt16] = Least significant bits
		/// </summary>
		/// <param name="signedValue">Value to convert</param>
		/// <returns>Array of 2 UInt16 registers</returns>
		public static UInt16[] Int32ToTwoRegister(Int32 signedValue)
		{
			var orderValue = Convert.ToString(signedValue, 2);
			// Reuses the bit pattern, so -2 becomes 4294967294, which is 65535 and 65534.
			var unsignedValue = Convert.ToUInt32(orderValue, 2);
			return UInt32ToTwoRegister(unsignedValue);
		}
	}
}
