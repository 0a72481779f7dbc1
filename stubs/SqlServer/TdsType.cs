// Part of the SQL Server stand-in (see Program.cs): the TDS data types that the stand-in
// reads from RPC parameters and writes as columns and output parameters.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

class TdsType
{
	public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimeN = 0x6F, Guid = 0x24, DecimalN = 0x6A, NumericN = 0x6C,
		VarChar = 0xA7, Char = 0xAF, NVarChar = 0xE7, NChar = 0xEF, VarBinary = 0xA5, Binary = 0xAD;
	public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

	public byte Token;
	public int Length;        // byte length of fixed types, max length of the others (0xFFFF: max)
	public byte Precision, Scale;
	public byte[] CollationBytes = Collation;

	public TdsType(byte token, int length) { Token = token; Length = length; }

	bool IsShortLength => Token is VarChar or Char or NVarChar or NChar or VarBinary or Binary;
	bool IsPlp => IsShortLength && Length == 0xFFFF;
	bool HasCollation => Token is VarChar or Char or NVarChar or NChar;

	public static TdsType Read(BinaryReader r)
	{
		byte token = r.ReadByte();
		switch (token)
		{
			// fixed-length types are turned into their nullable forms
			case 0x30: return new TdsType(IntN, 1);
			case 0x34: return new TdsType(IntN, 2);
			case 0x38: return new TdsType(IntN, 4);
			case 0x7F: return new TdsType(IntN, 8);
			case 0x32: return new TdsType(BitN, 1);
			case 0x3E: return new TdsType(FltN, 8);
			case 0x3B: return new TdsType(FltN, 4);
			case 0x3D: return new TdsType(DateTimeN, 8);
			case IntN: case BitN: case FltN: case DateTimeN: case Guid:
				return new TdsType(token, r.ReadByte());
			case DecimalN: case NumericN:
				// Numeric is folded into decimal here, so this type reports decimal when it is
				// written; SQL Server keeps the numeric and decimal tokens apart.
				return new TdsType(DecimalN, r.ReadByte()) { Precision = r.ReadByte(), Scale = r.ReadByte() };
			case VarChar: case Char: case NVarChar: case NChar:
				return new TdsType(token, r.ReadUInt16()) { CollationBytes = r.ReadBytes(5) };
			case VarBinary: case Binary:
				return new TdsType(token, r.ReadUInt16());
		}
		// Tokens not handled above, such as money, datetime2 or the text and ntext types, throw
		// here, whereas SQL Server accepts them.
		throw new NotSupportedException($"TDS type 0x{token:X2} is not supported by the stand-in.");
	}

	public void Write(BinaryWriter w)
	{
		w.Write(Token);
		if (IsShortLength) w.Write((ushort)Length); else w.Write((byte)Length);
		if (Token == DecimalN) { w.Write(Precision); w.Write(Scale); }
		if (HasCollation) w.Write(CollationBytes);
	}

	public object ReadValue(BinaryReader r)
	{
		byte[] data;
		if (IsPlp) data = ReadPlp(r);
		else if (IsShortLength) { ushort n = r.ReadUInt16(); data = n == 0xFFFF ? null : r.ReadBytes(n); }
		else { byte n = r.ReadByte(); data = n == 0 ? null : r.ReadBytes(n); }
		if (data == null) return null;
		switch (Token)
		{
			case IntN:
				return data.Length switch { 1 => data[0], 2 => BitConverter.ToInt16(data), 4 => BitConverter.ToInt32(data), _ => (object)BitConverter.ToInt64(data) };
			case BitN: return data[0] != 0;
			case FltN: return data.Length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
			case DateTimeN:
				if (data.Length == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(data)).AddMinutes(BitConverter.ToUInt16(data, 2));
				return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) / 0.3));
			case Guid: return new System.Guid(data);
			case DecimalN:
				decimal d = (decimal)new BigInteger(data.AsSpan(1), isUnsigned: true) / (decimal)BigInteger.Pow(10, Scale);
				return data[0] == 1 ? d : -d;
			// Character data is decoded as Latin-1 whatever collation was read, whereas SQL Server
			// decodes with the code page of the column's collation.
			case VarChar: case Char: return Encoding.Latin1.GetString(data);
			case NVarChar: case NChar: return Encoding.Unicode.GetString(data);
			default: return data;
		}
	}

	static byte[] ReadPlp(BinaryReader r)
	{
		if (r.ReadUInt64() == ulong.MaxValue) return null;
		MemoryStream m = new MemoryStream();
		for (uint n = r.ReadUInt32(); n != 0; n = r.ReadUInt32()) m.Write(r.ReadBytes((int)n));
		return m.ToArray();
	}

	public void WriteValue(BinaryWriter w, object value)
	{
		if (value == null || value is DBNull)
		{
			if (IsPlp) w.Write(ulong.MaxValue);
			else if (IsShortLength) w.Write((ushort)0xFFFF);
			else w.Write((byte)0);
			return;
		}
		byte[] data = Bytes(value);
		if (IsPlp)
		{
			w.Write((ulong)data.Length);
			if (data.Length > 0) { w.Write((uint)data.Length); w.Write(data); }
			w.Write(0u);
		}
		else if (IsShortLength) { w.Write((ushort)data.Length); w.Write(data); }
		else { w.Write((byte)data.Length); w.Write(data); }
	}

	byte[] Bytes(object value)
	{
		CultureInfo inv = CultureInfo.InvariantCulture;
		switch (Token)
		{
			case IntN:
				long l = Convert.ToInt64(value, inv);
				return BitConverter.GetBytes(l).AsSpan(0, Length).ToArray();
			case BitN: return new[] { (byte)(Convert.ToInt64(value, inv) != 0 ? 1 : 0) };
			case FltN: return Length == 4 ? BitConverter.GetBytes(Convert.ToSingle(value, inv)) : BitConverter.GetBytes(Convert.ToDouble(value, inv));
			case DateTimeN:
				DateTime t = value is DateTime dt ? dt : DateTime.Parse(Convert.ToString(value, inv), inv);
				int days = (t.Date - new DateTime(1900, 1, 1)).Days;
				uint ticks = (uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3);
				if (ticks >= 300 * 86400) { days++; ticks = 0; }
				if (Length == 4) return BitConverter.GetBytes((ushort)days).Concat(BitConverter.GetBytes((ushort)t.TimeOfDay.TotalMinutes)).ToArray();
				return BitConverter.GetBytes(days).Concat(BitConverter.GetBytes(ticks)).ToArray();
			case Guid:
				return value switch { byte[] b => b, System.Guid g => g.ToByteArray(), _ => System.Guid.Parse(value.ToString()).ToByteArray() };
			case DecimalN:
				decimal dec = Convert.ToDecimal(value, inv);
				BigInteger scaled = new BigInteger(Math.Round(Math.Abs(dec) * (decimal)BigInteger.Pow(10, Scale)));
				byte[] mag = new byte[Length - 1];
				scaled.ToByteArray(isUnsigned: true).CopyTo(mag, 0);
				return new[] { (byte)(dec < 0 ? 0 : 1) }.Concat(mag).ToArray();
			case VarChar: case Char: return Encoding.Latin1.GetBytes(Text(value));
			case NVarChar: case NChar: return Encoding.Unicode.GetBytes(Text(value));
			default: return value as byte[] ?? Encoding.UTF8.GetBytes(Text(value));
		}
	}

	static string Text(object value) => value switch
	{
		byte[] b => Encoding.UTF8.GetString(b),
		double d => d.ToString("R", CultureInfo.InvariantCulture),
		_ => Convert.ToString(value, CultureInfo.InvariantCulture),
	};

	// The column type for a SQLite result column: from its declared type, else from its values.
	public static TdsType ForColumn(string declared, IEnumerable<object> values)
	{
		string d = (declared ?? string.Empty).ToUpperInvariant();
		if (d.Contains("BIGINT")) return new TdsType(IntN, 8);
		if (d.Contains("SMALLINT")) return new TdsType(IntN, 2);
		if (d.Contains("TINYINT")) return new TdsType(IntN, 1);
		if (d == "INT") return new TdsType(IntN, 4);
		if (d.Contains("BIT")) return new TdsType(BitN, 1);
		if (d.Contains("UNIQUEIDENTIFIER")) return new TdsType(Guid, 16);
		if (d.Contains("DATE") || d.Contains("TIME")) return new TdsType(DateTimeN, 8);
		// DEC, NUMERIC and MONEY columns go out as 8-byte floats and can lose decimal digits,
		// whereas SQL Server sends such columns as decimal or money.
		if (d.Contains("FLOAT") || d.Contains("REAL") || d.Contains("DOUBLE") || d.Contains("DEC") || d.Contains("NUMERIC") || d.Contains("MONEY"))
			return new TdsType(FltN, 8);
		List<object> present = values.Where(v => v != null && v is not DBNull).ToList();
		if (d.Contains("CHAR") || d.Contains("TEXT") || d.Contains("CLOB") || (!d.Contains("INT") && present.Any(v => v is string)))
			return new TdsType(NVarChar, present.Any(v => Text(v).Length > 4000) ? 0xFFFF : 8000);
		if (d.Contains("BINARY") || d.Contains("BLOB") || d.Contains("IMAGE") || present.Any(v => v is byte[]))
			return new TdsType(VarBinary, present.Any(v => ((byte[])v).Length > 8000) ? 0xFFFF : 8000);
		if (present.Any(v => v is double)) return new TdsType(FltN, 8);
		return new TdsType(IntN, present.All(v => Convert.ToInt64(v) is >= int.MinValue and <= int.MaxValue) ? 4 : 8);
	}
}
