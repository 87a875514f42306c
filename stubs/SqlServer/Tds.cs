// Stands in for SQL Server (TDS listener handing work to PostgreSQL).
// This file: TDS packets, the token writer, and the wire form of the data types both ways.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace CysaRio.AgencyPortal.SqlServerStandIn
{
    /// <summary>Reads and writes TDS messages (one or more packets each) on a socket.</summary>
    sealed class TdsConnection(Stream stream)
    {
        public int PacketSize = 4096;
        private byte packetId;

        /// <summary>Reads one whole message; returns null when the client has gone.</summary>
        public (byte Type, byte Status, byte[] Data)? Read()
        {
            var data = new MemoryStream();
            var header = new byte[8];
            byte type = 0, status = 0;
            bool first = true;
            while (true)
            {
                if (!ReadExactly(header)) return null;
                int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
                var body = new byte[length - 8];
                if (!ReadExactly(body)) return null;
                if (first) { type = header[0]; status = header[1]; first = false; }
                data.Write(body);
                if ((header[1] & 0x01) != 0) return (type, status, data.ToArray());
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            try { stream.ReadExactly(buffer); return true; }
            catch (Exception e) when (e is EndOfStreamException or IOException or SocketException) { return false; }
        }

        /// <summary>Sends a message, split into packets of the negotiated size.</summary>
        public void Send(byte type, byte[] payload)
        {
            int max = PacketSize - 8, offset = 0;
            do
            {
                int n = Math.Min(max, payload.Length - offset);
                var packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(offset + n >= payload.Length ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
                // The SPID field is always 51 on every connection, whereas SQL Server writes the
                // session's own process ID into each packet header it sends.
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), 51);
                packet[6] = ++packetId;
                Array.Copy(payload, offset, packet, 8, n);
                stream.Write(packet);
                offset += n;
            } while (offset < payload.Length);
            stream.Flush();
        }
    }

    /// <summary>Little-endian reader over a request body.</summary>
    sealed class Reader(byte[] data, int pos = 0)
    {
        public int Pos = pos;
        public bool More => Pos < data.Length;
        public byte Peek => data[Pos];
        public byte Byte() => data[Pos++];
        public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Pos)); Pos += 2; return v; }
        public uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Pos)); Pos += 4; return v; }
        public ulong ULong() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Pos)); Pos += 8; return v; }
        public byte[] Bytes(int n) { var v = data.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
        public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public string BVarChar() => Unicode(Byte());
        public string UsVarChar() => Unicode(UShort());
        /// <summary>Skips ALL_HEADERS at the start of a batch, RPC or transaction request.</summary>
        public void SkipAllHeaders() { int total = (int)UInt(); Pos += total - 4; }
    }

    /// <summary>Builds a reply token stream.</summary>
    sealed class TokenWriter
    {
        private readonly MemoryStream ms = new();
        public byte[] ToArray() => ms.ToArray();
        public void Byte(byte b) => ms.WriteByte(b);
        public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
        public void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
        public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
        public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
        public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Writes a token whose body is prefixed by its ushort length.</summary>
        public void Sized(byte token, Action<TokenWriter> body)
        {
            var inner = new TokenWriter();
            body(inner);
            var bytes = inner.ToArray();
            Byte(token); UShort(bytes.Length); Bytes(bytes);
        }

        public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const int CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(byte token, int status, int curCmd, long count) { Byte(token); UShort(status); UShort(curCmd); Long(count); }

        public void EnvChange(byte type, string newValue, string oldValue) =>
            Sized(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue) =>
            Sized(0xE3, w => { w.Byte(type); w.Byte((byte)newValue.Length); w.Bytes(newValue); w.Byte((byte)oldValue.Length); w.Bytes(oldValue); });

        /// <summary>ERROR (0xAA) or INFO (0xAB).</summary>
        public void Message(byte token, int number, byte cls, string text, string proc = "") =>
            Sized(token, w =>
            {
                // The state byte is always 1, whereas SQL Server sends the state that belongs to
                // the error or message being raised.
                w.Int(number); w.Byte(1); w.Byte(cls);
                w.UsVarChar(text.Length > 4000 ? text[..4000] : text);
                // The server name is always "portal" and the line number is always 1, whereas SQL
                // Server reports its own instance name and the line in the batch or procedure that
                // raised the message.
                w.BVarChar("portal"); w.BVarChar(proc); w.Int(1);
            });

        /// <summary>COLMETADATA followed by one ROW per row.</summary>
        public void ResultSet(IReadOnlyList<string> names, IReadOnlyList<SqlType> types, IEnumerable<object[]> rows)
        {
            Byte(0x81); UShort(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                // Every column goes out with user type 0 and the same flags (nullable,
                // updatability unknown), whereas SQL Server reports each column's real
                // nullability, identity and updatability.
                Int(0); UShort(0x0009); types[i].WriteInfo(this);
                BVarChar(names[i].Length > 128 ? names[i][..128] : names[i]);
            }
            foreach (var row in rows)
            {
                Byte(0xD1);
                for (int i = 0; i < types.Count; i++) types[i].WriteValue(this, row[i]);
            }
        }

        /// <summary>RETURNVALUE (0xAC) for an output parameter.</summary>
        public void ReturnValue(int ordinal, string name, SqlType type, object value)
        {
            Byte(0xAC); UShort(ordinal); BVarChar(name); Byte(0x01); Int(0); UShort(0x0009);
            type.WriteInfo(this); type.WriteValue(this, value);
        }
    }

    /// <summary>
    /// A TDS TYPE_INFO: the wire type and its length, precision, scale or collation. Reads
    /// parameter values and writes result values; values are the CLR types Npgsql uses.
    /// </summary>
    sealed class SqlType
    {
        public byte Id;              // wire type (the nullable forms: INTN, BITN, FLTN, ...)
        public int Length;           // INTN/FLTN/BITN/GUID size, or max bytes of (var)char/binary; 0xFFFF = MAX
        public byte Precision, Scale;
        public byte[] Collation;
        public List<SqlType> Columns; // table-valued parameter columns

        // Latin1_General_100_CI_AS_SC_UTF8: varchar parameters arrive as UTF-8.
        public static readonly byte[] DefaultCollation = [0x09, 0x04, 0xD0, 0x24, 0x00];
        static readonly DateTime Day0 = new(1, 1, 1), Day1900 = new(1900, 1, 1);

        public static SqlType Int(int size) => new() { Id = 0x26, Length = size };
        public static SqlType Bit() => new() { Id = 0x68, Length = 1 };
        public static SqlType Float(int size) => new() { Id = 0x6D, Length = size };
        public static SqlType Decimal(byte scale) => new() { Id = 0x6A, Length = 17, Precision = 38, Scale = scale };
        public static SqlType Guid() => new() { Id = 0x24, Length = 16 };
        public static SqlType Date() => new() { Id = 0x28 };
        public static SqlType Time() => new() { Id = 0x29, Scale = 7 };
        public static SqlType DateTime2() => new() { Id = 0x2A, Scale = 7 };
        public static SqlType DateTimeOffset() => new() { Id = 0x2B, Scale = 7 };
        public static SqlType NVarChar(bool max) => new() { Id = 0xE7, Length = max ? 0xFFFF : 8000, Collation = DefaultCollation };
        public static SqlType VarBinary() => new() { Id = 0xA5, Length = 0xFFFF };

        bool IsText => Id is 0xA7 or 0xAF or 0xE7 or 0xEF;
        bool IsUnicode => Id is 0xE7 or 0xEF;
        bool IsBinary => Id is 0xA5 or 0xAD;
        bool IsPlp => (IsText || IsBinary) && Length == 0xFFFF;

        /// <summary>The PostgreSQL type a parameter of this type is bound as.</summary>
        public string PgType => Id switch
        {
            0x30 or 0x34 => "smallint", 0x38 => "integer", 0x7F => "bigint",
            0x26 => Length switch { 1 or 2 => "smallint", 4 => "integer", _ => "bigint" },
            0x32 or 0x68 => "boolean",
            0x3B => "real", 0x3E => "double precision", 0x6D => Length == 4 ? "real" : "double precision",
            0x6A or 0x6C or 0x3C or 0x7A or 0x6E => "numeric",
            0x24 => "uuid", 0x28 => "date", 0x29 => "time",
            0x3A or 0x3D or 0x6F or 0x2A => "timestamp", 0x2B => "timestamptz",
            0xA5 or 0xAD => "bytea",
            0xF3 => (Columns.Count > 0 ? Columns[0].PgType : "integer") + "[]",
            _ => "text",
        };

        public static SqlType ReadInfo(Reader r)
        {
            var t = new SqlType { Id = r.Byte() };
            switch (t.Id)
            {
                case 0x30: t.Length = 1; break;
                case 0x32: t.Length = 1; break;
                case 0x34: t.Length = 2; break;
                case 0x38 or 0x3A or 0x3B or 0x7A: t.Length = 4; break;
                case 0x3C or 0x3D or 0x3E or 0x7F: t.Length = 8; break;
                case 0x24 or 0x26 or 0x68 or 0x6D or 0x6E or 0x6F: t.Length = r.Byte(); break;
                case 0x6A or 0x6C: t.Length = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case 0x28: break;
                case 0x29 or 0x2A or 0x2B: t.Scale = r.Byte(); break;
                case 0xA5 or 0xAD: t.Length = r.UShort(); break;
                case 0xA7 or 0xAF or 0xE7 or 0xEF: t.Length = r.UShort(); t.Collation = r.Bytes(5); break;
                case 0xF3:
                    r.BVarChar(); r.BVarChar(); r.BVarChar();   // database, schema, type name
                    t.Columns = [];
                    int count = r.UShort();
                    for (int i = 0; count != 0xFFFF && i < count; i++)
                    {
                        r.UInt(); r.UShort();                   // user type, flags
                        t.Columns.Add(ReadInfo(r));
                        r.BVarChar();                           // column name (empty)
                    }
                    while (r.Peek != 0x00)                      // TVP_ORDER_UNIQUE / TVP_COLUMN_ORDERING
                    {
                        byte token = r.Byte();
                        int n = r.UShort();
                        r.Pos += n * (token == 0x10 ? 3 : 2);
                    }
                    r.Byte();
                    break;
                // Types outside this switch, such as xml, sql_variant, CLR user-defined types,
                // text, ntext and image, throw here, whereas SQL Server accepts parameters of
                // those types.
                default: throw new NotSupportedException($"TDS type 0x{t.Id:X2} is not supported by the stand-in");
            }
            return t;
        }

        public object ReadValue(Reader r)
        {
            if (Id == 0xF3)
            {
                var values = new List<object>();
                while (r.Byte() == 0x01)
                {
                    var row = Columns.Select(c => c.ReadValue(r)).ToArray();
                    // Only the first column of each table-valued parameter row is kept, so the
                    // parameter ends up as a one-dimensional array of that column's values. SQL
                    // Server keeps a table-valued parameter as a full table with all its columns.
                    values.Add(row.Length > 0 ? row[0] : DBNull.Value);
                }
                var array = Array.CreateInstance(values.FirstOrDefault(v => v != DBNull.Value)?.GetType() ?? typeof(int), values.Count);
                for (int i = 0; i < values.Count; i++) array.SetValue(values[i] == DBNull.Value ? null : values[i], i);
                return array;
            }
            if (IsText || IsBinary)
            {
                byte[] bytes;
                if (IsPlp)
                {
                    ulong total = r.ULong();
                    if (total == ulong.MaxValue) return DBNull.Value;
                    var ms = new MemoryStream();
                    for (uint n = r.UInt(); n != 0; n = r.UInt()) ms.Write(r.Bytes((int)n));
                    bytes = ms.ToArray();
                }
                else
                {
                    int n = r.UShort();
                    if (n == 0xFFFF) return DBNull.Value;
                    bytes = r.Bytes(n);
                }
                if (IsBinary) return bytes;
                if (IsUnicode) return Encoding.Unicode.GetString(bytes);
                bool utf8 = (BinaryPrimitives.ReadUInt32LittleEndian(Collation) & (1u << 26)) != 0;
                return (utf8 ? Encoding.UTF8 : Encoding.Latin1).GetString(bytes);
            }
            bool fixedLength = Id is 0x30 or 0x32 or 0x34 or 0x38 or 0x3A or 0x3B or 0x3C or 0x3D or 0x3E or 0x7A or 0x7F;
            int len = fixedLength ? Length : r.Byte();
            if (len == 0) return DBNull.Value;
            var b = r.Bytes(len);
            switch (Id)
            {
                case 0x30 or 0x34 or 0x38 or 0x7F or 0x26:
                    return len switch
                    {
                        1 => (short)b[0],
                        2 => BinaryPrimitives.ReadInt16LittleEndian(b),
                        4 => BinaryPrimitives.ReadInt32LittleEndian(b),
                        _ => (object)BinaryPrimitives.ReadInt64LittleEndian(b),
                    };
                case 0x32 or 0x68: return b[0] != 0;
                case 0x3B or 0x3E or 0x6D:
                    return len == 4 ? BinaryPrimitives.ReadSingleLittleEndian(b) : (object)BinaryPrimitives.ReadDoubleLittleEndian(b);
                case 0x3C or 0x7A or 0x6E:
                    long money = len == 4 ? BinaryPrimitives.ReadInt32LittleEndian(b)
                        : ((long)BinaryPrimitives.ReadInt32LittleEndian(b) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(4));
                    return money / 10000m;
                case 0x6A or 0x6C:
                    var magnitude = new BigInteger(b.AsSpan(1), isUnsigned: true);
                    var value = (decimal)magnitude / (decimal)BigInteger.Pow(10, Scale);
                    return b[0] == 1 ? value : -value;
                case 0x24: return new System.Guid(b);
                case 0x28: return Day0.AddDays(ReadDays(b, 0));
                case 0x29: return TimeSpan.FromTicks(ReadTime(b, len));
                case 0x2A: return Day0.AddDays(ReadDays(b, len - 3)).AddTicks(ReadTime(b, len - 3));
                case 0x2B:
                    var utc = Day0.AddDays(ReadDays(b, len - 5)).AddTicks(ReadTime(b, len - 5));
                    // The offset minutes at the end of the value are never read, so the same
                    // instant comes back with a zero offset. SQL Server keeps the sent offset as
                    // part of a datetimeoffset value.
                    return new DateTimeOffset(utc, TimeSpan.Zero);
                case 0x3A or 0x3D or 0x6F:
                    if (len == 4)
                        return Day1900.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(b)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(2)));
                    return Day1900.AddDays(BinaryPrimitives.ReadInt32LittleEndian(b))
                        .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(4)) * (TimeSpan.TicksPerSecond / 300.0)));
            }
            throw new NotSupportedException($"TDS type 0x{Id:X2}");
        }

        static int ReadDays(byte[] b, int at) => b[at] | b[at + 1] << 8 | b[at + 2] << 16;

        /// <summary>A time part of the given byte length, as 100ns ticks.</summary>
        long ReadTime(byte[] b, int len)
        {
            long v = 0;
            for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i];
            for (int s = Scale; s < 7; s++) v *= 10;
            return v;
        }

        public void WriteInfo(TokenWriter w)
        {
            w.Byte(Id);
            switch (Id)
            {
                case 0x24 or 0x26 or 0x68 or 0x6D: w.Byte((byte)Length); break;
                case 0x6A: w.Byte((byte)Length); w.Byte(Precision); w.Byte(Scale); break;
                case 0x29 or 0x2A or 0x2B: w.Byte(Scale); break;
                case 0xA5: w.UShort(Length); break;
                case 0xE7: w.UShort(Length); w.Bytes(Collation); break;
            }
        }

        public void WriteValue(TokenWriter w, object v)
        {
            bool isNull = v == null || v == DBNull.Value;
            if (Id is 0xE7 or 0xA5)
            {
                byte[] bytes = isNull ? null : Id == 0xA5 ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v));
                if (Length != 0xFFFF)
                {
                    w.UShort(isNull ? 0xFFFF : bytes.Length);
                    if (!isNull) w.Bytes(bytes);
                    return;
                }
                if (isNull) { w.Long(-1); return; }
                w.Long(bytes.Length);
                if (bytes.Length > 0) { w.Int(bytes.Length); w.Bytes(bytes); }
                w.Int(0);
                return;
            }
            if (isNull) { w.Byte(0); return; }
            switch (Id)
            {
                case 0x26:
                    long l = Convert.ToInt64(v);
                    w.Byte((byte)Length);
                    for (int i = 0; i < Length; i++) w.Byte((byte)(l >> (8 * i)));
                    break;
                case 0x68: w.Byte(1); w.Byte(Convert.ToBoolean(v) ? (byte)1 : (byte)0); break;
                case 0x6D:
                    w.Byte((byte)Length);
                    if (Length == 4) w.Int(BitConverter.SingleToInt32Bits(Convert.ToSingle(v)));
                    else w.Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v)));
                    break;
                case 0x6A:
                    decimal d = Convert.ToDecimal(v);
                    int[] bits = decimal.GetBits(d);
                    var scaled = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                    int valueScale = (bits[3] >> 16) & 0xFF;
                    scaled = Scale >= valueScale ? scaled * BigInteger.Pow(10, Scale - valueScale) : scaled / BigInteger.Pow(10, valueScale - Scale);
                    w.Byte(17); w.Byte(d >= 0 ? (byte)1 : (byte)0);
                    var mag = new byte[16];
                    scaled.TryWriteBytes(mag, out _, isUnsigned: true);
                    w.Bytes(mag);
                    break;
                case 0x24: w.Byte(16); w.Bytes(((System.Guid)v).ToByteArray()); break;
                case 0x28: w.Byte(3); WriteDays(w, ToDateTime(v)); break;
                case 0x29: w.Byte(5); WriteTime(w, ((TimeSpan)v).Ticks); break;
                case 0x2A:
                    var dt = ToDateTime(v);
                    w.Byte(8); WriteTime(w, dt.TimeOfDay.Ticks); WriteDays(w, dt);
                    break;
                case 0x2B:
                    var dto = v is DateTimeOffset o ? o : new DateTimeOffset(System.DateTime.SpecifyKind((DateTime)v, DateTimeKind.Utc));
                    var u = dto.UtcDateTime;
                    w.Byte(10); WriteTime(w, u.TimeOfDay.Ticks); WriteDays(w, u); w.UShort((short)dto.Offset.TotalMinutes);
                    break;
                default: throw new NotSupportedException($"writing TDS type 0x{Id:X2}");
            }
        }

        static DateTime ToDateTime(object v) => v switch
        {
            DateOnly d => d.ToDateTime(TimeOnly.MinValue),
            DateTimeOffset o => o.DateTime,
            _ => (DateTime)v,
        };

        static void WriteDays(TokenWriter w, DateTime d)
        {
            int days = (d.Date - Day0).Days;
            w.Byte((byte)days); w.Byte((byte)(days >> 8)); w.Byte((byte)(days >> 16));
        }

        static void WriteTime(TokenWriter w, long ticks)
        {
            for (int i = 0; i < 5; i++) w.Byte((byte)(ticks >> (8 * i)));
        }

        /// <summary>
        /// The TDS type a PostgreSQL result column is sent as (by type oid); values decide the
        /// decimal scale and whether text needs nvarchar(max).
        /// </summary>
        public static SqlType ForPostgres(uint oid, IEnumerable<object> values) => oid switch
        {
            23 => Int(4), 20 => Int(8), 21 => Int(2), 16 => Bit(),
            700 => Float(4), 701 => Float(8),
            1700 or 790 => Decimal((byte)Math.Min(38, values.Where(v => v is decimal).Select(v => (int)((decimal)v).Scale).DefaultIfEmpty(0).Max())),
            2950 => Guid(), 1082 => Date(), 1083 => Time(), 1114 => DateTime2(), 1184 => DateTimeOffset(),
            17 => VarBinary(),
            _ => NVarChar(values.Any(v => v is string s && s.Length > 4000)),
        };

        /// <summary>The type an output parameter is returned as: the one the caller declared.</summary>
        public SqlType ForOutput(object value) => Id switch
        {
            0x30 or 0x34 or 0x38 or 0x7F or 0x26 => Int(Length),
            0x32 or 0x68 => Bit(),
            0x3B or 0x3E or 0x6D => Float(Length),
            0x6A or 0x6C or 0x3C or 0x7A or 0x6E => Decimal(value is decimal d ? d.Scale : Scale),
            0x24 => Guid(), 0x28 => Date(), 0x29 => Time(), 0x2B => DateTimeOffset(),
            0x3A or 0x3D or 0x6F or 0x2A => DateTime2(),
            0xA5 or 0xAD => VarBinary(),
            _ => NVarChar(true),
        };
    }
}
