using System;

namespace selteVan
{
/// <summary>CRC-32 (IEEE, как в zip) участка буфера.</summary>
public class Crc32Calculator
{
	public UInt32	CalcCrc( byte[] data, int offset, int len)
	{
		return System.IO.Hashing.Crc32.HashToUInt32( new ReadOnlySpan<byte>( data, offset, len));
	}
}
}
