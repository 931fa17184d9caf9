// TDS 7.4 wire format: packets, the client's request encoding and the server's token encoding.
// Only the parts that System.Data.SqlClient uses for logins, RPC calls, SQL batches and
// transaction-manager requests are here.
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads and writes whole TDS messages (one or more packets) on a stream.</summary>
    sealed class TdsStream
    {
        readonly Stream s;
        public int PacketSize = 4096;
        readonly byte[] hdr = new byte[8];

        public TdsStream(Stream s) { this.s = s; }

        /// <summary>Next message: packet type, status of its first packet, joined payload; null at end of stream.</summary>
        public (byte type, byte status, byte[] data)? Read()
        {
            var ms = new MemoryStream();
            byte type = 0, status = 0;
            for (bool first = true; ; first = false)
            {
                if (!Fill(hdr, 8)) return null;
                int len = BinaryPrimitives.ReadUInt16BigEndian(hdr.AsSpan(2));
                if (first) { type = hdr[0]; status = hdr[1]; }
                var body = new byte[Math.Max(0, len - 8)];
                if (!Fill(body, body.Length)) return null;
                ms.Write(body);
                if ((hdr[1] & 0x01) != 0) return (type, status, ms.ToArray());
            }
        }

        bool Fill(byte[] b, int n)
        {
            for (int got = 0; got < n;)
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        /// <summary>Sends a reply message (packet type 0x04) split to the negotiated packet size.</summary>
        public void Write(byte[] payload, byte type = 0x04)
        {
            int room = Math.Max(512, PacketSize) - 8, pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(room, payload.Length - pos);
                var p = new byte[n + 8];
                p[0] = type;
                p[1] = (byte)(pos + n >= payload.Length ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
                // Bytes 4 and 5 put a fixed SPID of 51 (0x0033) in every packet, and the window
                // byte is always 0; a real SQL Server writes the session's own SPID there.
                p[4] = 0; p[5] = 0x33; p[6] = id++; p[7] = 0;
                Buffer.BlockCopy(payload, pos, p, 8, n);
                s.Write(p, 0, p.Length);
                pos += n;
            } while (pos < payload.Length);
            s.Flush();
        }
    }

    /// <summary>Type of a parameter as the client declared it (TYPE_INFO).</summary>
    sealed class TypeInfo
    {
        public byte Type;
        public int Len;          // declared length (bytes) or 0xFFFF for (max)
        public byte Prec, Scale;
        public bool IsPlp => (Type == 0xE7 || Type == 0xA7 || Type == 0xA5) && Len == 0xFFFF;
        public bool IsString => Type is 0xE7 or 0xEF or 0x63 or 0xA7 or 0xAF or 0x23;
    }

    /// <summary>One RPC parameter as received.</summary>
    sealed class RpcParam
    {
        public string Name;      // exactly as sent, with '@'
        public byte Status;      // 0x01 = output (by reference)
        public TypeInfo Type;
        public object Value;     // null for NULL
    }

    /// <summary>Little-endian reader over a request payload.</summary>
    sealed class TdsReader
    {
        public readonly byte[] B;
        public int P;
        public TdsReader(byte[] b, int p = 0) { B = b; P = p; }
        public bool Eof => P >= B.Length;
        public byte U8() => B[P++];
        public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(P)); P += 2; return v; }
        public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(B.AsSpan(P)); P += 4; return v; }
        public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(B.AsSpan(P)); P += 8; return v; }
        public byte[] Take(int n) { if (n < 0 || P + n > B.Length) throw new InvalidDataException("short TDS message"); var v = B.AsSpan(P, n).ToArray(); P += n; return v; }
        public string Ucs2(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
        public string BVarChar() => Ucs2(U8());

        /// <summary>Skips ALL_HEADERS (transaction descriptor etc.); the stand-in tracks transactions itself.</summary>
        public void SkipAllHeaders()
        {
            int start = P;
            uint total = U32();
            P = start + (int)total;
        }

        public TypeInfo ReadTypeInfo()
        {
            var t = new TypeInfo { Type = U8() };
            switch (t.Type)
            {
                case 0x30: t.Len = 1; break;                       // TINYINT
                case 0x32: t.Len = 1; break;                       // BIT
                case 0x34: t.Len = 2; break;                       // SMALLINT
                case 0x38: case 0x3A: case 0x3B: case 0x7A: t.Len = 4; break; // INT, SMALLDATETIME, REAL, SMALLMONEY
                case 0x7F: case 0x3D: case 0x3E: case 0x3C: t.Len = 8; break; // BIGINT, DATETIME, FLOAT, MONEY
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.Len = U8(); break;
                case 0x6A: case 0x6C: t.Len = U8(); t.Prec = U8(); t.Scale = U8(); break; // DECIMALN, NUMERICN
                case 0x28: break;                                  // DATE
                case 0x2A: t.Scale = U8(); break;                  // DATETIME2N
                case 0xA5: case 0xAD: t.Len = U16(); break;        // VARBINARY, BINARY
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = U16(); Take(5); break; // (N)(VAR)CHAR + collation
                case 0x23: case 0x63: t.Len = (int)U32(); Take(5); break; // TEXT, NTEXT + collation
                case 0x22: t.Len = (int)U32(); break;              // IMAGE
                // Types that are absent from the switch, such as time, datetimeoffset,
                // sql_variant, xml and table-valued parameters, end here with
                // NotSupportedException, whereas SQL Server accepts them as RPC parameters.
                default: throw new NotSupportedException($"TDS parameter type 0x{t.Type:X2} is not supported by the stand-in");
            }
            return t;
        }

        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        static readonly Encoding Cp1252 = CodePagesEncodingProvider.Instance.GetEncoding(1252);

        public object ReadValue(TypeInfo t)
        {
            byte[] raw;
            switch (t.Type)
            {
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x3A: case 0x3B: case 0x7A:
                case 0x7F: case 0x3D: case 0x3E: case 0x3C:
                    raw = Take(t.Len); break;
                case 0x28: { int n = U8(); if (n == 0) return null; raw = Take(n); break; }
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: case 0x6A: case 0x6C: case 0x2A:
                    { int n = U8(); if (n == 0) return null; raw = Take(n); break; }
                case 0x23: case 0x63: case 0x22:
                    { uint n = U32(); if (n == 0xFFFFFFFF) return null; raw = Take((int)n); break; }
                default:
                    if (t.IsPlp)
                    {
                        if (U64() == ulong.MaxValue) return null;
                        var ms = new MemoryStream();
                        for (uint n; (n = U32()) != 0;) ms.Write(Take((int)n));
                        raw = ms.ToArray();
                    }
                    else { int n = U16(); if (n == 0xFFFF) return null; raw = Take(n); }
                    break;
            }
            switch (t.Type)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    return raw.Length switch { 1 => (object)(short)raw[0], 2 => BitConverter.ToInt16(raw), 4 => BitConverter.ToInt32(raw), _ => BitConverter.ToInt64(raw) };
                case 0x32: case 0x68: return raw[0] != 0;
                case 0x3B: case 0x3E: case 0x6D: return raw.Length == 4 ? (double)BitConverter.ToSingle(raw) : BitConverter.ToDouble(raw);
                case 0x3C: case 0x7A: case 0x6E:
                    return (raw.Length == 4 ? BitConverter.ToInt32(raw) : ((long)BitConverter.ToInt32(raw, 0) << 32) | BitConverter.ToUInt32(raw, 4)) / 10000m;
                case 0x3D: case 0x3A: case 0x6F:
                    if (raw.Length == 4) return Epoch1900.AddDays(BitConverter.ToUInt16(raw)).AddMinutes(BitConverter.ToUInt16(raw, 2));
                    return Epoch1900.AddDays(BitConverter.ToInt32(raw)).AddTicks((long)Math.Round(BitConverter.ToUInt32(raw, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case 0x28: return DateTime.MinValue.AddDays(raw[0] | raw[1] << 8 | raw[2] << 16);
                case 0x2A:
                    {
                        int tl = raw.Length - 3; ulong units = 0;
                        for (int i = tl - 1; i >= 0; i--) units = units << 8 | raw[i];
                        int d = raw[tl] | raw[tl + 1] << 8 | raw[tl + 2] << 16;
                        return DateTime.MinValue.AddDays(d).AddTicks((long)(units * (ulong)Math.Pow(10, 7 - t.Scale)));
                    }
                case 0x6A: case 0x6C:
                    {
                        var mag = new BigInteger(raw.AsSpan(1), isUnsigned: true);
                        decimal v = (decimal)mag / (decimal)BigInteger.Pow(10, t.Scale);
                        return raw[0] == 1 ? v : -v;
                    }
                case 0x24: return new Guid(raw);
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(raw);
                // Non-Unicode text is always decoded as code page 1252, and the five collation
                // bytes that ReadTypeInfo skipped play no part; SQL Server uses the code page of
                // each value's own collation.
                case 0xA7: case 0xAF: case 0x23: return Cp1252.GetString(raw); // the code page of the collation sent at login
                default: return raw; // binary types
            }
        }
    }

    /// <summary>Kinds of values the stand-in sends back.</summary>
    enum Wire { IntN, Bit, DateTime, Float, Decimal, Guid, NVarChar, NVarMax, VarBinMax }

    sealed class OutType
    {
        public Wire Kind; public int Len; public byte Prec, Scale;
        public OutType(Wire k, int len = 0) { Kind = k; Len = len; }

        /// <summary>The type to answer an output parameter with, following the client's declared type.</summary>
        public static OutType ForClient(TypeInfo t) => t.Type switch
        {
            0x30 => new OutType(Wire.IntN, 1), 0x34 => new OutType(Wire.IntN, 2), 0x38 => new OutType(Wire.IntN, 4),
            0x7F => new OutType(Wire.IntN, 8), 0x26 => new OutType(Wire.IntN, t.Len),
            0x32 or 0x68 => new OutType(Wire.Bit),
            0x3D or 0x3A or 0x6F or 0x28 or 0x2A => new OutType(Wire.DateTime),
            0x3B or 0x3E or 0x6D => new OutType(Wire.Float),
            0x6A or 0x6C => new OutType(Wire.Decimal) { Prec = t.Prec, Scale = t.Scale },
            0x3C or 0x7A or 0x6E => new OutType(Wire.Decimal) { Prec = 19, Scale = 4 },
            0x24 => new OutType(Wire.Guid),
            0xE7 or 0xEF or 0xA7 or 0xAF when !t.IsPlp => new OutType(Wire.NVarChar, t.Type is 0xE7 or 0xEF ? t.Len : t.Len * 2),
            0xA5 or 0xAD or 0x22 => new OutType(Wire.VarBinMax),
            _ => new OutType(Wire.NVarMax),
        };

        /// <summary>The type to send a PostgreSQL result column as, from the CLR type Npgsql reads it as.</summary>
        public static OutType ForColumn(Type clr) =>
            clr == typeof(int) || clr == typeof(short) || clr == typeof(byte) ? new OutType(Wire.IntN, 4)
            : clr == typeof(long) ? new OutType(Wire.IntN, 8)
            : clr == typeof(bool) ? new OutType(Wire.Bit)
            : clr == typeof(DateTime) || clr == typeof(DateOnly) || clr == typeof(DateTimeOffset) ? new OutType(Wire.DateTime)
            : clr == typeof(double) || clr == typeof(float) ? new OutType(Wire.Float)
            : clr == typeof(byte[]) ? new OutType(Wire.VarBinMax)
            : new OutType(Wire.NVarMax);
    }

    /// <summary>Builds a reply: a buffer of tokens.</summary>
    sealed class TdsWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneInXact = 0x04, DoneCount = 0x10, DoneAttn = 0x20;
        readonly MemoryStream m = new MemoryStream();

        public byte[] ToArray() => m.ToArray();
        public int Length => (int)m.Length;
        public void U8(int v) => m.WriteByte((byte)v);
        public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); m.Write(b); }
        public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); m.Write(b); }
        public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); m.Write(b); }
        public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); m.Write(b); }
        public void Bytes(ReadOnlySpan<byte> b) => m.Write(b);
        public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s ??= ""; if (s.Length > 4000) s = s.Substring(0, 4000); U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            U8(0xE3); U16(1 + newValue.Length + oldValue.Length); U8(type); Bytes(newValue); Bytes(oldValue);
        }

        public static byte[] BVarCharBytes(string s) { var w = new TdsWriter(); w.BVarChar(s); return w.ToArray(); }

        public void Done(byte token, ushort status, ushort curCmd, ulong count) { U8(token); U16(status); U16(curCmd); U64(count); }

        public void Error(int number, byte cls, string message, string proc)
        {
            var b = new TdsWriter();
            // The state is always 1, the server name is always SqlServerStandIn and the line
            // number is always 1; SQL Server reports the real state, its own server name and the
            // line that raised the error.
            b.I32(number); b.U8(1); b.U8(cls); b.UsVarChar(message); b.BVarChar("SqlServerStandIn"); b.BVarChar(proc); b.I32(1);
            U8(0xAA); U16(b.Length); Bytes(b.ToArray());
        }

        public void TypeInfo(OutType t)
        {
            switch (t.Kind)
            {
                case Wire.IntN: U8(0x26); U8(t.Len); break;
                case Wire.Bit: U8(0x68); U8(1); break;
                // Every date-like kind goes out as 8-byte datetime, so a date or datetime2 output
                // parameter comes back as datetime with 1/300-second rounding; SQL Server returns
                // the declared type.
                case Wire.DateTime: U8(0x6F); U8(8); break;
                case Wire.Float: U8(0x6D); U8(8); break;
                // Decimals always declare the 17-byte form, and a precision of 0 becomes 38; SQL
                // Server chooses 5, 9, 13 or 17 bytes from the precision.
                case Wire.Decimal: U8(0x6A); U8(17); U8(t.Prec == 0 ? 38 : t.Prec); U8(t.Scale); break;
                case Wire.Guid: U8(0x24); U8(16); break;
                case Wire.NVarChar: U8(0xE7); U16(t.Len); Bytes(Collation); break;
                case Wire.NVarMax: U8(0xE7); U16(0xFFFF); Bytes(Collation); break;
                case Wire.VarBinMax: U8(0xA5); U16(0xFFFF); break;
            }
        }

        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        static readonly DateTime MinSql = new DateTime(1753, 1, 1), MaxSql = new DateTime(9999, 12, 31, 23, 59, 59, 997);

        public void Value(OutType t, object v)
        {
            if (v is DBNull) v = null;
            switch (t.Kind)
            {
                case Wire.IntN:
                    if (v == null) { U8(0); break; }
                    long l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    U8(t.Len);
                    for (int i = 0; i < t.Len; i++) U8((int)(l >> (8 * i)));
                    break;
                case Wire.Bit:
                    if (v == null) U8(0); else { U8(1); U8(Convert.ToBoolean(v, CultureInfo.InvariantCulture) ? 1 : 0); }
                    break;
                case Wire.DateTime:
                    {
                        if (v == null) { U8(0); break; }
                        DateTime d = v switch
                        {
                            DateOnly x => x.ToDateTime(TimeOnly.MinValue),
                            DateTimeOffset x => x.LocalDateTime,
                            DateTime x when x.Kind == DateTimeKind.Utc => x.ToLocalTime(),
                            _ => Convert.ToDateTime(v, CultureInfo.InvariantCulture),
                        };
                        // Values outside the datetime range are clamped to its first or last
                        // representable instant instead of failing; SQL Server raises a conversion
                        // error for them.
                        if (d < MinSql) d = MinSql;
                        if (d > MaxSql) d = MaxSql;
                        int days = (d.Date - Epoch1900).Days;
                        long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 300L * 86400) { days++; ticks = 0; }
                        U8(8); I32(days); U32((uint)ticks);
                        break;
                    }
                case Wire.Float:
                    if (v == null) U8(0); else { U8(8); U64((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture))); }
                    break;
                case Wire.Decimal:
                    {
                        if (v == null) { U8(0); break; }
                        decimal dv = Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture), t.Scale);
                        var mag = BigInteger.Abs(new BigInteger(dv * (decimal)Math.Pow(10, t.Scale)));
                        var bytes = new byte[16];
                        mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                        U8(17); U8(dv < 0 ? 0 : 1); Bytes(bytes);
                        break;
                    }
                case Wire.Guid:
                    if (v == null) U8(0); else { U8(16); Bytes((v is Guid g ? g : Guid.Parse(v.ToString())).ToByteArray()); }
                    break;
                case Wire.NVarChar:
                    {
                        if (v == null) { U16(0xFFFF); break; }
                        var b = Encoding.Unicode.GetBytes(Text(v));
                        U16(b.Length); Bytes(b);
                        break;
                    }
                case Wire.NVarMax:
                    Plp(v == null ? null : Encoding.Unicode.GetBytes(Text(v)));
                    break;
                case Wire.VarBinMax:
                    Plp(v == null ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Text(v)));
                    break;
            }
        }

        public static string Text(object v) => v switch
        {
            string s => s,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
            bool b => b ? "1" : "0",
            _ => Convert.ToString(v, CultureInfo.InvariantCulture),
        };

        void Plp(byte[] b)
        {
            if (b == null) { U64(ulong.MaxValue); return; }
            U64((ulong)b.Length);
            if (b.Length > 0) { U32((uint)b.Length); Bytes(b); }
            U32(0);
        }

        public void ColMetadata(string[] names, OutType[] types)
        {
            U8(0x81); U16(names.Length);
            // Each column has user type 0 and flags 0x0001, so every column reports as nullable
            // and nothing else; SQL Server sets these flags from the column's real nullability,
            // identity and updatability.
            for (int i = 0; i < names.Length; i++) { U32(0); U16(0x0001); TypeInfo(types[i]); BVarChar(names[i]); }
        }

        public void Row(OutType[] types, object[] values)
        {
            U8(0xD1);
            for (int i = 0; i < types.Length; i++) Value(types[i], values[i]);
        }

        public void ReturnValue(int ordinal, string name, OutType t, object v)
        {
            // An output value longer than the client's declared nvarchar(n) goes back as nvarchar(max).
            if (t.Kind == Wire.NVarChar && v != null && v is not DBNull && Text(v).Length * 2 > t.Len) t = new OutType(Wire.NVarMax);
            U8(0xAC); U16(ordinal); BVarChar(name); U8(0x01); U32(0); U16(0x0001); TypeInfo(t); Value(t, v);
        }
    }
}
