// Замена SQL Server (stubs/SqlServer): пакеты и токены протокола TDS 7.4 (MS-TDS) —
// чтение сообщений клиента, запись ответов, кодирование значений по типам.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub
{
    // Типы пакетов и токенов, которые нужны заглушке.
    static class Tds
    {
        public const byte PktBatch = 1, PktRpc = 3, PktReply = 4, PktAttention = 6, PktTm = 14, PktLogin7 = 16, PktPrelogin = 18;
        public const byte StatusEom = 0x01, StatusReset = 0x08, StatusResetSkipTran = 0x10;
        public const byte TokColMetadata = 0x81, TokRow = 0xD1, TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF,
            TokError = 0xAA, TokInfo = 0xAB, TokLoginAck = 0xAD, TokEnvChange = 0xE3, TokReturnStatus = 0x79, TokReturnValue = 0xAC;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        // Типы TDS
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DecimalN = 0x6A, NumericN = 0x6C, MoneyN = 0x6E, DateTimeN = 0x6F,
            NVarChar = 0xE7, BigVarChar = 0xA7, BigChar = 0xAF, NChar = 0xEF, BigVarBinary = 0xA5, BigBinary = 0xAD, Guid = 0x24,
            Date = 0x28, Time = 0x29, DateTime2 = 0x2A, DateTimeOffset = 0x2B, Text = 0x23, NText = 0x63, Image = 0x22,
            Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTim4 = 0x3A, Flt4 = 0x3B, Money = 0x3C,
            DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F, Xml = 0xF1;
        // Сопоставление Cyrillic_General_CI_AS: LCID 0x0419, без учёта регистра, кодовая страница 1251.
        public static readonly byte[] Collation = { 0x19, 0x04, 0xD0, 0x00, 0x00 };
        public static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    }

    // Сообщение клиента (склеенные пакеты до EOM).
    class TdsMessage
    {
        public byte Type;
        public bool Reset;
        public byte[] Data;
    }

    // Чтение и запись сообщений поверх сокета.
    class TdsStream
    {
        readonly NetworkStream net;
        public int PacketSize = 4096;
        public TdsStream(NetworkStream s) { net = s; }

        void ReadExact(byte[] buf, int off, int len)
        {
            while (len > 0)
            {
                int n = net.Read(buf, off, len);
                if (n <= 0) throw new EndOfStreamException();
                off += n; len -= n;
            }
        }

        public TdsMessage Read()
        {
            var body = new MemoryStream();
            var head = new byte[8];
            var msg = new TdsMessage();
            bool first = true;
            while (true)
            {
                ReadExact(head, 0, 8);
                int len = (head[2] << 8) | head[3];
                var part = new byte[len - 8];
                ReadExact(part, 0, part.Length);
                if (first) { msg.Type = head[0]; msg.Reset = (head[1] & (Tds.StatusReset | Tds.StatusResetSkipTran)) != 0; first = false; }
                body.Write(part, 0, part.Length);
                if ((head[1] & Tds.StatusEom) != 0) break;
            }
            msg.Data = body.ToArray();
            return msg;
        }

        // Ответ режется на пакеты размера PacketSize.
        public void Write(byte type, byte[] data)
        {
            int max = PacketSize - 8, off = 0; byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off);
                var pkt = new byte[n + 8];
                pkt[0] = type; pkt[1] = (byte)(off + n >= data.Length ? Tds.StatusEom : 0);
                // Bytes 4–5 (SPID) and 7 (window) stay zero in this stub, whereas SQL Server
                // writes the session's SPID into the header of every reply packet.
                pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8); pkt[6] = id++;
                Buffer.BlockCopy(data, off, pkt, 8, n);
                net.Write(pkt, 0, pkt.Length);
                off += n;
            } while (off < data.Length);
            net.Flush();
        }
    }

    // Разбор входящих данных (little-endian).
    class TdsReader
    {
        public readonly byte[] B; public int Pos;
        public TdsReader(byte[] b, int pos = 0) { B = b; Pos = pos; }
        public bool Eof => Pos >= B.Length;
        public byte U8() => B[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(B, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(B, Pos); Pos += 4; return v; }
        public uint U32() { var v = BitConverter.ToUInt32(B, Pos); Pos += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(B, Pos); Pos += 8; return v; }
        public ulong U64() { var v = BitConverter.ToUInt64(B, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(B, Pos, r, 0, n); Pos += n; return r; }
        public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(B, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => Ucs2(U8());
        public string UsVarChar() => Ucs2(U16());

        // PLP-значение (varchar(max) и т.п.): null -> null.
        public byte[] Plp()
        {
            ulong total = U64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true) { int n = I32(); if (n == 0) break; ms.Write(B, Pos, n); Pos += n; }
            return ms.ToArray();
        }
    }

    // Описание параметра RPC: имя, признак OUTPUT, тип и значение.
    class RpcParam
    {
        public string Name;
        public bool Output;
        public byte Type;
        public object Value;   // .NET-значение или DBNull
    }

    static class TdsValues
    {
        static Encoding Enc(byte[] collation)
        {
            int lcid = collation == null ? 0x419 : (collation[0] | (collation[1] << 8) | ((collation[2] & 0x0F) << 16));
            // Only LCIDs 0x419, 0x422 and 0x423 map to code page 1251, and every other LCID falls
            // back to 1252; SQL Server instead takes the code page from the collation's own locale
            // or sort id.
            try { return Encoding.GetEncoding(lcid == 0x419 || lcid == 0x422 || lcid == 0x423 ? 1251 : 1252); }
            catch { return Encoding.Latin1; }
        }

        // TYPE_INFO + значение параметра RPC.
        public static object ReadTyped(TdsReader r, out byte type)
        {
            type = r.U8();
            switch (type)
            {
                case Tds.Null: return DBNull.Value;
                case Tds.Int1: return r.U8();
                case Tds.Bit: return r.U8() != 0;
                case Tds.Int2: return (short)r.U16();
                case Tds.Int4: return r.I32();
                case Tds.Int8: return r.I64();
                case Tds.Flt4: { var v = BitConverter.ToSingle(r.B, r.Pos); r.Pos += 4; return v; }
                case Tds.Flt8: { var v = BitConverter.ToDouble(r.B, r.Pos); r.Pos += 8; return v; }
                case Tds.DateTime: return DateTimeFrom(r, 8);
                case Tds.DateTim4: return DateTimeFrom(r, 4);
                case Tds.Money: return MoneyFrom(r, 8);
                case Tds.Money4: return MoneyFrom(r, 4);
                case Tds.IntN:
                case Tds.BitN:
                case Tds.FltN:
                case Tds.MoneyN:
                case Tds.DateTimeN:
                case Tds.Guid:
                    {
                        r.U8(); int len = r.U8();
                        if (len == 0) return DBNull.Value;
                        switch (type)
                        {
                            case Tds.IntN: return len == 1 ? (object)r.U8() : len == 2 ? (short)r.U16() : len == 4 ? r.I32() : (object)r.I64();
                            case Tds.BitN: return r.U8() != 0;
                            case Tds.FltN: { object v = len == 4 ? BitConverter.ToSingle(r.B, r.Pos) : (object)BitConverter.ToDouble(r.B, r.Pos); r.Pos += len; return v; }
                            case Tds.MoneyN: return MoneyFrom(r, len);
                            case Tds.DateTimeN: return DateTimeFrom(r, len);
                            default: return new Guid(r.Bytes(16));
                        }
                    }
                case Tds.DecimalN:
                case Tds.NumericN:
                    {
                        r.U8(); r.U8(); int scale = r.U8(); int len = r.U8();
                        if (len == 0) return DBNull.Value;
                        bool pos = r.U8() == 1;
                        var mag = new byte[16]; Buffer.BlockCopy(r.B, r.Pos, mag, 0, len - 1); r.Pos += len - 1;
                        var d = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !pos, (byte)scale);
                        return d;
                    }
                case Tds.Date:
                    {
                        int len = r.U8(); if (len == 0) return DBNull.Value;
                        int days = r.B[r.Pos] | (r.B[r.Pos + 1] << 8) | (r.B[r.Pos + 2] << 16); r.Pos += 3;
                        return new DateTime(1, 1, 1).AddDays(days);
                    }
                case Tds.Time:
                case Tds.DateTime2:
                case Tds.DateTimeOffset:
                    {
                        int scale = r.U8(); int len = r.U8(); if (len == 0) return DBNull.Value;
                        int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        long t = 0; for (int i = 0; i < tlen; i++) t |= (long)r.B[r.Pos + i] << (8 * i);
                        r.Pos += tlen;
                        for (int i = scale; i < 7; i++) t *= 10;
                        if (type == Tds.Time) return new TimeSpan(t);
                        int days = r.B[r.Pos] | (r.B[r.Pos + 1] << 8) | (r.B[r.Pos + 2] << 16); r.Pos += 3;
                        var dt = new DateTime(1, 1, 1).AddDays(days).AddTicks(t);
                        // The offset is added to the stored UTC time and then dropped, so a
                        // datetimeoffset parameter arrives as a plain DateTime with no offset; SQL
                        // Server keeps both the UTC instant and the offset.
                        if (type == Tds.DateTimeOffset) { short off = (short)r.U16(); return dt.AddMinutes(off); }
                        return dt;
                    }
                case Tds.NVarChar:
                case Tds.NChar:
                case Tds.BigVarChar:
                case Tds.BigChar:
                    {
                        int max = r.U16(); var coll = r.Bytes(5);
                        byte[] raw;
                        if (max == 0xFFFF) raw = r.Plp();
                        else { int len = r.U16(); raw = len == 0xFFFF ? null : r.Bytes(len); }
                        if (raw == null) return DBNull.Value;
                        return type == Tds.NVarChar || type == Tds.NChar ? Encoding.Unicode.GetString(raw) : Enc(coll).GetString(raw);
                    }
                case Tds.BigVarBinary:
                case Tds.BigBinary:
                    {
                        int max = r.U16();
                        if (max == 0xFFFF) { var raw = r.Plp(); return raw == null ? DBNull.Value : (object)raw; }
                        int len = r.U16(); return len == 0xFFFF ? DBNull.Value : (object)r.Bytes(len);
                    }
                case Tds.Text:
                case Tds.NText:
                case Tds.Image:
                    {
                        r.I32(); byte[] coll = null;
                        if (type != Tds.Image) coll = r.Bytes(5);
                        int len = r.I32();
                        if (len == -1) return DBNull.Value;
                        var raw = r.Bytes(len);
                        return type == Tds.Image ? raw : type == Tds.NText ? Encoding.Unicode.GetString(raw) : (object)Enc(coll).GetString(raw);
                    }
                case Tds.Xml:
                    {
                        if (r.U8() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
                        var raw = r.Plp(); return raw == null ? DBNull.Value : (object)Encoding.Unicode.GetString(raw);
                    }
                default:
                    // Other parameter types, such as sql_variant, UDTs or table-valued parameters,
                    // throw here, whereas SQL Server accepts them.
                    throw new NotSupportedException("Тип параметра TDS 0x" + type.ToString("X2") + " не поддержан заглушкой");
            }
        }

        static object DateTimeFrom(TdsReader r, int len)
        {
            if (len == 4) { int d = r.U16(); int m = r.U16(); return Tds.Epoch.AddDays(d).AddMinutes(m); }
            int days = r.I32(); uint ticks = r.U32();
            return Tds.Epoch.AddDays(days).AddMilliseconds(Math.Round(ticks * 10.0 / 3.0));
        }

        static object MoneyFrom(TdsReader r, int len)
        {
            long v = len == 4 ? r.I32() : ((long)r.I32() << 32) | r.U32();
            return v / 10000m;
        }
    }

    // Колонка результата: тип TDS, выбранный по типу .NET значения из PostgreSQL.
    class ColInfo
    {
        public string Name;
        public Type ClrType;
        public byte Scale;     // для decimal
        public bool Max;       // nvarchar(max)/varbinary(max)
    }

    // Построитель потока токенов ответа.
    class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public byte[] ToArray() => ms.ToArray();
        public int Length => (int)ms.Length;
        public void U8(int v) => ms.WriteByte((byte)v);
        public void U16(int v) { ms.WriteByte((byte)v); ms.WriteByte((byte)(v >> 8)); }
        public void I32(int v) => ms.Write(BitConverter.GetBytes(v), 0, 4);
        public void I64(long v) => ms.Write(BitConverter.GetBytes(v), 0, 8);
        public void Raw(byte[] b) => ms.Write(b, 0, b.Length);
        public void BVarChar(string s) { s ??= ""; U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s ??= ""; U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newV, string oldV)
        {
            var t = new TokenWriter(); t.U8(type); t.BVarChar(newV); t.BVarChar(oldV);
            U8(Tds.TokEnvChange); U16(t.Length); Raw(t.ToArray());
        }

        public void EnvCollation()
        {
            U8(Tds.TokEnvChange); U16(1 + 1 + 5 + 1); U8(7); U8(5); Raw(Tds.Collation); U8(0);
        }

        public void LoginAck(string prog)
        {
            var t = new TokenWriter(); t.U8(1); t.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); t.BVarChar(prog);
            // The reported server version is a fixed value, not the build of a running server.
            t.Raw(new byte[] { 16, 0, 0x10, 0x00 });   // версия "сервера" 16.0
            U8(Tds.TokLoginAck); U16(t.Length); Raw(t.ToArray());
        }

        public void Message(bool error, int number, byte cls, string text, string proc = "")
        {
            // Severity is passed through, but state and line number are always 1 and the server
            // name is constant; SQL Server reports the real state, the line within the batch or
            // procedure, and its own instance name.
            var t = new TokenWriter(); t.I32(number); t.U8(1); t.U8(cls); t.UsVarChar(text ?? ""); t.BVarChar("SmartBudgetSql"); t.BVarChar(proc); t.I32(1);
            U8(error ? Tds.TokError : Tds.TokInfo); U16(t.Length); Raw(t.ToArray());
        }

        public void Done(byte token, ushort status, ushort curCmd, long rows)
        {
            U8(token); U16(status); U16(curCmd); I64(rows);
        }

        public void ReturnStatus(int v) { U8(Tds.TokReturnStatus); I32(v); }

        // TYPE_INFO колонки.
        void TypeInfo(ColInfo c)
        {
            var t = c.ClrType;
            // Metadata comes only from the .NET type. Strings always declare nvarchar with 8000
            // bytes (or max) in the fixed collation, binaries declare 8000 bytes, and decimals
            // declare precision 38. SQL Server instead reports each column's declared type,
            // length, precision and collation.
            if (t == typeof(int)) { U8(Tds.IntN); U8(4); }
            else if (t == typeof(long)) { U8(Tds.IntN); U8(8); }
            else if (t == typeof(short)) { U8(Tds.IntN); U8(2); }
            else if (t == typeof(byte)) { U8(Tds.IntN); U8(1); }
            else if (t == typeof(bool)) { U8(Tds.BitN); U8(1); }
            else if (t == typeof(double)) { U8(Tds.FltN); U8(8); }
            else if (t == typeof(float)) { U8(Tds.FltN); U8(4); }
            else if (t == typeof(decimal)) { U8(Tds.DecimalN); U8(17); U8(38); U8(c.Scale); }
            else if (t == typeof(System.DateTime)) { U8(Tds.DateTimeN); U8(8); }
            else if (t == typeof(byte[])) { U8(Tds.BigVarBinary); U16(c.Max ? 0xFFFF : 8000); }
            else { U8(Tds.NVarChar); U16(c.Max ? 0xFFFF : 8000); Raw(Tds.Collation); }
        }

        public void ColMetadata(IList<ColInfo> cols)
        {
            U8(Tds.TokColMetadata); U16(cols.Count);
            foreach (var c in cols) { I32(0); U16(0x0001 | 0x0008); TypeInfo(c); BVarChar(c.Name); }
        }

        public void Row(IList<ColInfo> cols, object[] vals)
        {
            U8(Tds.TokRow);
            for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
        }

        public void ReturnValue(int ordinal, string name, ColInfo c, object v)
        {
            U8(Tds.TokReturnValue); U16(ordinal); BVarChar(name); U8(1); I32(0); U16(0x0001); TypeInfo(c); Value(c, v);
        }

        void Plp(byte[] b)
        {
            if (b == null) { I64(-1); return; }
            I64(b.Length);
            if (b.Length > 0) { I32(b.Length); Raw(b); }
            I32(0);
        }

        public void Value(ColInfo c, object v)
        {
            var t = c.ClrType;
            bool nul = v == null || v is DBNull;
            if (t == typeof(string) || t == typeof(byte[]))
            {
                byte[] b = nul ? null : t == typeof(string) ? Encoding.Unicode.GetBytes(v.ToString()) : (byte[])v;
                if (c.Max) Plp(b);
                else if (b == null) U16(0xFFFF);
                else { U16(b.Length); Raw(b); }
                return;
            }
            if (nul) { U8(0); return; }
            if (t == typeof(int)) { U8(4); I32(Convert.ToInt32(v)); }
            else if (t == typeof(long)) { U8(8); I64(Convert.ToInt64(v)); }
            else if (t == typeof(short)) { U8(2); U16(Convert.ToInt16(v)); }
            else if (t == typeof(byte)) { U8(1); U8(Convert.ToByte(v)); }
            else if (t == typeof(bool)) { U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); }
            else if (t == typeof(double)) { U8(8); Raw(BitConverter.GetBytes(Convert.ToDouble(v))); }
            else if (t == typeof(float)) { U8(4); Raw(BitConverter.GetBytes(Convert.ToSingle(v))); }
            else if (t == typeof(decimal))
            {
                decimal d = Math.Round(Convert.ToDecimal(v), c.Scale);
                // приводим к масштабу колонки: целое = d * 10^scale
                var bits = decimal.GetBits(d);
                int sc = (bits[3] >> 16) & 0xFF;
                var mant = new System.Numerics.BigInteger(new decimal(bits[0], bits[1], bits[2], false, 0));
                for (; sc < c.Scale; sc++) mant *= 10;
                var mb = mant.ToByteArray(); var buf = new byte[16]; Buffer.BlockCopy(mb, 0, buf, 0, Math.Min(16, mb.Length));
                U8(17); U8(d < 0 ? 0 : 1); Raw(buf);
            }
            else if (t == typeof(System.DateTime))
            {
                var dt = (System.DateTime)v;
                // Earlier values are clamped to Tds.Epoch, whereas SQL Server's datetime encodes
                // dates before the epoch as negative day counts.
                if (dt < Tds.Epoch) dt = Tds.Epoch;
                int days = (int)(dt.Date - Tds.Epoch).TotalDays;
                long ticks = (long)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                U8(8); I32(days); I32((int)ticks);
            }
        }
    }
}
