/*
 * Tests Module1's argument-type conversion check and ReturnValue, which writes a CLR value into a
 * 32-byte JADE parameter block. Returned reads the type code at offset 0 and the eight bytes from
 * offset 8, so each case shows the result, type and value that were written.
 */
using System;
using Xunit;

namespace CWPFControl.Tests
{
	public class Module1Tests
	{
		[Fact]
		public void ArgumentTypesConvertOnlyAlongTheWideningPairs()
		{
			Assert.True(Module1.CanConvertFrom(typeof(string), typeof(string)));
			Assert.True(Module1.CanConvertFrom(typeof(int), typeof(short)));
			Assert.True(Module1.CanConvertFrom(typeof(int), typeof(ushort)));
			Assert.True(Module1.CanConvertFrom(typeof(int), typeof(uint)));
			Assert.True(Module1.CanConvertFrom(typeof(byte), typeof(sbyte)));
			Assert.True(Module1.CanConvertFrom(typeof(long), typeof(ulong)));
			Assert.True(Module1.CanConvertFrom(typeof(double), typeof(float)));
			// Int accepts short, ushort and uint but neither long nor byte.
			Assert.False(Module1.CanConvertFrom(typeof(int), typeof(long)));
			Assert.False(Module1.CanConvertFrom(typeof(int), typeof(byte)));
			Assert.False(Module1.CanConvertFrom(typeof(short), typeof(int)));
			Assert.False(Module1.CanConvertFrom(typeof(int), typeof(string)));
		}

		static unsafe (int Result, short Type, long Value) Returned(object value)
		{
			var buffer = new byte[32];
			// The marker survives only if nothing is written, as the 1000 case shows.
			buffer[0] = 0xEE;
			fixed (byte* block = buffer)
			{
				int result = Module1.ReturnValue(value, (DskParam*)block);
				// A 64-bit read also covers 32-bit values, since the rest of the zeroed buffer
				// stays zero.
				return (result, *(short*)block, *(long*)(block + 8));
			}
		}

		[Fact]
		public void AResolvedValueIsWrittenIntoTheJadeParameterBlock()
		{
			Assert.Equal((0, (short)7, 1L), Returned(true));
			Assert.Equal((0, (short)4, 0xFFFFFFFFL), Returned(-1)); // 32 bits at 8
			Assert.Equal((0, (short)4, 65535L), Returned((ushort)65535));
			Assert.Equal((0, (short)42, long.MinValue), Returned(long.MinValue));
			// A float is widened to double, so its bits equal those of 1.5 as a double.
			Assert.Equal((0, (short)21, BitConverter.DoubleToInt64Bits(1.5)), Returned(1.5f));
			Assert.Equal((0, (short)52, 200L), Returned((byte)200));
			// A char is written as its code, 65 for 'A'.
			Assert.Equal((0, (short)6, 65L), Returned('A'));
			Assert.Equal((1000, (short)0xEE, 0L), Returned(new object()));
		}
	}
}
