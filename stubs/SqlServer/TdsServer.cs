// Part of the SQL Server stand-in: the TDS 7.4 side, as much of it as Mono's SqlClient uses.
// PRELOGIN (no encryption), LOGIN7 (any login), SQL batches and RPC sp_executesql come in; result
// sets, row counts and ERROR tokens go out. Each connection has a thread of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    /// <summary>
    /// Listens on the loopback address and gives each accepted connection its own background
    /// thread, which reads whole TDS messages (packets joined until the end-of-message bit) and
    /// answers each one by its type byte. SQL batches and sp_executesql calls go to the shared
    /// Database. Its results come back as COLMETADATA, ROW and DONE tokens built by TokenWriter and
    /// are then split back into packets. Any exception from the database becomes an ERROR token
    /// instead. Unlike SQL Server, it never checks a login, always refuses encryption in its
    /// PRELOGIN reply, and answers every request type it does not handle with an error.
    /// </summary>
    public class TdsServer
    {
        private const int _PacketSize = 4096;

        /// <summary>
        /// SQL_Latin1_General_CP1_CI_AS: the client needs a collation to send string parameters.
        /// </summary>
        private static readonly byte[] _Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly Database _Database;
        private readonly TcpListener _Listener;

        public TdsServer(Database database, int port)
        {
            _Database = database;
            _Listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint) _Listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _Listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;

                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte type;
                    byte[] message;

                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        switch (type)
                        {
                            case 0x12:
                                WriteMessage(stream, PreLoginResponse());
                                break;
                            case 0x10:
                                // The LOGIN7 message is not read at all, so every user name and
                                // password is accepted, unlike SQL Server, which authenticates the
                                // login.
                                WriteMessage(stream, LoginResponse());
                                break;
                            case 0x01:
                                WriteMessage(stream, Batch(message));
                                break;
                            case 0x03:
                                WriteMessage(stream, Rpc(message));
                                break;
                            case 0x06:
                                WriteMessage(stream, Done(0xFD, 0x20, 0));
                                break;
                            default:
                                WriteMessage(stream, Failure(0xFD, "Unsupported request type " + type));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
            }
        }

        #region Packets

        /// <summary>
        /// One whole message, joined from its packets; null when the client has gone.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;

            while (true)
            {
                if (!ReadExactly(stream, header, 8))
                {
                    return null;
                }

                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];

                if (!ReadExactly(stream, body, body.Length))
                {
                    return null;
                }

                message.Write(body, 0, body.Length);

                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;

            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }

            return true;
        }

        private static void WriteMessage(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;

            do
            {
                int size = Math.Min(_PacketSize - 8, message.Length - offset);
                bool last = offset + size >= message.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte) (last ? 0x01 : 0x00);
                packet[2] = (byte) ((size + 8) >> 8);
                packet[3] = (byte) (size + 8);
                // The SPID bytes of the header stay zero here, whereas SQL Server puts the
                // session's process id there.
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < message.Length);

            stream.Flush();
        }

        #endregion

        #region Login

        private static byte[] PreLoginResponse()
        {
            // VERSION, ENCRYPTION (NOT_SUP), INSTOPT and MARS, then the terminator.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            MemoryStream result = new MemoryStream();
            int offset = options.Length * 5 + 1;

            for (int i = 0; i < options.Length; i++)
            {
                result.WriteByte(tokens[i]);
                result.WriteByte((byte) (offset >> 8));
                result.WriteByte((byte) offset);
                result.WriteByte(0);
                result.WriteByte((byte) options[i].Length);
                offset += options[i].Length;
            }

            result.WriteByte(0xFF);

            foreach (byte[] option in options)
            {
                result.Write(option, 0, option.Length);
            }

            return result.ToArray();
        }

        private static byte[] LoginResponse()
        {
            // The database is always reported as master, whatever database the client asked for in
            // LOGIN7; SQL Server switches to the requested database or fails the login.
            TokenWriter w = new TokenWriter();

            // ENVCHANGE: database, SQL collation, packet size.
            w.EnvChange(1, "master", "master");
            w.Byte(0xE3);
            w.UShort(8);
            w.Byte(7);
            w.Byte(5);
            w.Bytes(_Collation);
            w.Byte(0);
            // The packet size is fixed at 4096 and the size the client asked for is ignored,
            // whereas SQL Server agrees on the size the client requests.
            w.EnvChange(4, _PacketSize.ToString(), _PacketSize.ToString());

            // LOGINACK: SQL interface, TDS 7.4, program name and version.
            string program = "SQL Server stand-in";
            w.Byte(0xAD);
            w.UShort(1 + 4 + 1 + program.Length * 2 + 4);
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.BVarChar(program);
            w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });

            w.Done(0xFD, 0, 0);
            return w.ToArray();
        }

        #endregion

        #region Requests

        private byte[] Batch(byte[] message)
        {
            int start = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);

            return Execute(sql, new Dictionary<string, object>(), false);
        }

        /// <summary>
        /// Only sp_executesql (proc id 10, or by name): the statement, its declarations, then the
        /// parameters by name.
        /// </summary>
        private byte[] Rpc(byte[] message)
        {
            try
            {
                int position = BitConverter.ToInt32(message, 0);
                int nameLength = BitConverter.ToUInt16(message, position);
                position += 2;
                string procedure;

                if (nameLength == 0xFFFF)
                {
                    procedure = BitConverter.ToUInt16(message, position) == 10 ? "sp_executesql" : "proc " + BitConverter.ToUInt16(message, position);
                    position += 2;
                }
                else
                {
                    procedure = Encoding.Unicode.GetString(message, position, nameLength * 2);
                    position += nameLength * 2;
                }

                if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    return Failure(0xFE, "Could not find stored procedure '" + procedure + "'.");
                }

                position += 2;
                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                ParameterReader reader = new ParameterReader(message, position);

                while (reader.HasMore)
                {
                    parameters.Add(reader.Read());
                }

                Dictionary<string, object> values = new Dictionary<string, object>();
                for (int i = 2; i < parameters.Count; i++)
                {
                    values[parameters[i].Key] = parameters[i].Value;
                }

                return Execute((string) parameters[0].Value, values, true);
            }
            catch (NotSupportedException ex)
            {
                return Failure(0xFE, ex.Message);
            }
        }

        private byte[] Execute(string sql, Dictionary<string, object> parameters, bool procedure)
        {
            List<Database.Result> results;

            try
            {
                results = _Database.Execute(sql, parameters);
            }
            catch (Exception ex)
            {
                return Failure(procedure ? (byte) 0xFE : (byte) 0xFD, ex.Message);
            }

            TokenWriter w = new TokenWriter();

            for (int i = 0; i < results.Count; i++)
            {
                Database.Result result = results[i];
                bool more = procedure || i < results.Count - 1;

                if (result.Columns != null)
                {
                    WriteResultSet(w, result);
                }

                w.Done(procedure ? (byte) 0xFF : (byte) 0xFD, (ushort) (0x10 | (more ? 0x01 : 0)), result.Count);
            }

            if (procedure)
            {
                w.Byte(0x79);
                w.Int(0);
                w.Done(0xFE, 0, 0);
            }
            else if (results.Count == 0)
            {
                w.Done(0xFD, 0, 0);
            }

            return w.ToArray();
        }

        private static byte[] Failure(byte doneToken, string text)
        {
            TokenWriter w = new TokenWriter();
            w.Byte(0xAA);
            w.UShort(4 + 1 + 1 + 2 + text.Length * 2 + 1 + 1 + 4);
            w.Int(50000);
            w.Byte(1);
            w.Byte(16);
            w.UShort(text.Length);
            w.Bytes(Encoding.Unicode.GetBytes(text));
            w.Byte(0);
            w.Byte(0);
            w.Int(1);
            w.Done(doneToken, 0x02, 0);
            return w.ToArray();
        }

        private static byte[] Done(byte token, ushort status, long count)
        {
            TokenWriter w = new TokenWriter();
            w.Done(token, status, count);
            return w.ToArray();
        }

        #endregion

        #region Result sets

        private static void WriteResultSet(TokenWriter w, Database.Result result)
        {
            w.Byte(0x81);
            w.UShort(result.Columns.Count);

            foreach (Database.Column column in result.Columns)
            {
                w.Int(0);
                // Every column is sent with user type 0 and flagged nullable, whatever the table
                // declares; SQL Server reports each column's actual nullability and other flags.
                w.UShort(0x0001);

                switch (column.Type)
                {
                    case SqlType.Bit:
                        w.Byte(0x68);
                        w.Byte(1);
                        break;
                    case SqlType.Float:
                        w.Byte(0x6D);
                        w.Byte(8);
                        break;
                    case SqlType.DateTime:
                        w.Byte(0x6F);
                        w.Byte(8);
                        break;
                    case SqlType.NVarChar:
                    case SqlType.NVarCharMax:
                        w.Byte(0xE7);
                        w.UShort(column.Type == SqlType.NVarChar ? 8000 : 0xFFFF);
                        w.Bytes(_Collation);
                        break;
                    // Only bit, float, datetime, nvarchar and the variable-length integer type are
                    // ever described, so every other column type is sent as an integer of the
                    // width given by its SqlType value.
                    default:
                        w.Byte(0x26);
                        w.Byte((byte) column.Type);
                        break;
                }

                w.BVarChar(column.Name);
            }

            foreach (object[] row in result.Rows)
            {
                w.Byte(0xD1);

                for (int i = 0; i < row.Length; i++)
                {
                    WriteValue(w, result.Columns[i].Type, row[i]);
                }
            }
        }

        private static void WriteValue(TokenWriter w, SqlType type, object value)
        {
            bool isNull = value == null || value is DBNull;

            switch (type)
            {
                case SqlType.NVarChar:
                case SqlType.NVarCharMax:
                    if (isNull)
                    {
                        w.Bytes(type == SqlType.NVarChar ? new byte[] { 0xFF, 0xFF } : BitConverter.GetBytes(ulong.MaxValue));
                        return;
                    }

                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));

                    if (type == SqlType.NVarChar)
                    {
                        w.UShort(text.Length);
                    }
                    else
                    {
                        w.Bytes(BitConverter.GetBytes((long) text.Length));
                        w.Int(text.Length);
                    }

                    w.Bytes(text);

                    if (type == SqlType.NVarCharMax && text.Length > 0)
                    {
                        w.Int(0);
                    }
                    return;
            }

            if (isNull)
            {
                w.Byte(0);
                return;
            }

            switch (type)
            {
                case SqlType.Bit:
                    w.Byte(1);
                    w.Byte((byte) (Convert.ToBoolean(value) ? 1 : 0));
                    break;
                case SqlType.Float:
                    w.Byte(8);
                    w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
                    break;
                case SqlType.DateTime:
                    DateTime time = value is DateTime ? (DateTime) value : DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    TimeSpan sinceEpoch = time - new DateTime(1900, 1, 1);
                    w.Byte(8);
                    w.Int(sinceEpoch.Days);
                    w.Int((int) (time.TimeOfDay.TotalMilliseconds * 3 / 10));
                    break;
                case SqlType.TinyInt:
                    w.Byte(1);
                    w.Byte(Convert.ToByte(value));
                    break;
                case SqlType.SmallInt:
                    w.Byte(2);
                    w.Bytes(BitConverter.GetBytes(Convert.ToInt16(value)));
                    break;
                case SqlType.Int:
                    w.Byte(4);
                    w.Int(Convert.ToInt32(value));
                    break;
                default:
                    w.Byte(8);
                    w.Bytes(BitConverter.GetBytes(Convert.ToInt64(value)));
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Little-endian token stream of one reply.
        /// </summary>
        private class TokenWriter
        {
            private readonly MemoryStream _Stream = new MemoryStream();

            public void Byte(byte value)
            {
                _Stream.WriteByte(value);
            }

            public void Bytes(byte[] value)
            {
                _Stream.Write(value, 0, value.Length);
            }

            public void UShort(int value)
            {
                Bytes(BitConverter.GetBytes((ushort) value));
            }

            public void Int(int value)
            {
                Bytes(BitConverter.GetBytes(value));
            }

            public void BVarChar(string value)
            {
                Byte((byte) value.Length);
                Bytes(Encoding.Unicode.GetBytes(value));
            }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                Byte(0xE3);
                UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
                Byte(type);
                BVarChar(newValue);
                BVarChar(oldValue);
            }

            public void Done(byte token, ushort status, long count)
            {
                Byte(token);
                UShort(status);
                // The current-command field is always 0xC1, whatever statement ran; SQL Server
                // sets it to match the statement that produced the DONE token.
                UShort(0xC1);
                Bytes(BitConverter.GetBytes(count));
            }

            public byte[] ToArray()
            {
                return _Stream.ToArray();
            }
        }

        /// <summary>
        /// Reads RPC parameters: name, status, TYPE_INFO and value, in the types that NHibernate and
        /// the Library send.
        /// </summary>
        private class ParameterReader
        {
            private readonly byte[] _Data;
            private int _Position;

            public ParameterReader(byte[] data, int position)
            {
                _Data = data;
                _Position = position;
            }

            public bool HasMore
            {
                get { return _Position < _Data.Length && _Data[_Position] != 0xFF && _Data[_Position] != 0x80; }
            }

            public KeyValuePair<string, object> Read()
            {
                int nameLength = _Data[_Position++];
                string name = Encoding.Unicode.GetString(_Data, _Position, nameLength * 2);
                _Position += nameLength * 2 + 1;
                byte type = _Data[_Position++];

                return new KeyValuePair<string, object>(name, ReadValue(type));
            }

            private object ReadValue(byte type)
            {
                switch (type)
                {
                    case 0x26:
                    case 0x68:
                    case 0x6D:
                    case 0x6F:
                        _Position++;
                        int length = _Data[_Position++];
                        object value = length == 0 ? null : FixedValue(type, length);
                        _Position += length;
                        return value;
                    case 0xE7:
                    case 0xEF:
                    case 0xA7:
                    case 0xAF:
                        Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252);
                        int maximum = U16();
                        _Position += 5;
                        return maximum == 0xFFFF ? ReadPlp(encoding) : ReadText(encoding, U16(), 0xFFFF);
                    case 0x63:
                    case 0x23:
                        Encoding textEncoding = type == 0x63 ? Encoding.Unicode : Encoding.GetEncoding(1252);
                        _Position += 4 + 5;
                        int textLength = BitConverter.ToInt32(_Data, _Position);
                        _Position += 4;
                        return ReadText(textEncoding, textLength, -1);
                    default:
                        throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
                }
            }

            private object FixedValue(byte type, int length)
            {
                if (type == 0x68)
                {
                    return _Data[_Position] != 0;
                }

                if (type == 0x6D)
                {
                    return length == 4 ? BitConverter.ToSingle(_Data, _Position) : BitConverter.ToDouble(_Data, _Position);
                }

                if (type == 0x6F)
                {
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(_Data, _Position)).AddMilliseconds(BitConverter.ToUInt32(_Data, _Position + 4) * 10.0 / 3);
                }

                switch (length)
                {
                    case 1:
                        return (int) _Data[_Position];
                    case 2:
                        return (int) BitConverter.ToInt16(_Data, _Position);
                    case 4:
                        return BitConverter.ToInt32(_Data, _Position);
                    default:
                        return BitConverter.ToInt64(_Data, _Position);
                }
            }

            private string ReadText(Encoding encoding, int length, int nullLength)
            {
                if (length == nullLength)
                {
                    return null;
                }

                string text = encoding.GetString(_Data, _Position, length);
                _Position += length;
                return text;
            }

            private string ReadPlp(Encoding encoding)
            {
                if (BitConverter.ToUInt64(_Data, _Position) == ulong.MaxValue)
                {
                    _Position += 8;
                    return null;
                }

                _Position += 8;
                MemoryStream text = new MemoryStream();
                int chunk;

                while ((chunk = BitConverter.ToInt32(_Data, _Position)) != 0)
                {
                    text.Write(_Data, _Position + 4, chunk);
                    _Position += 4 + chunk;
                }

                _Position += 4;
                return encoding.GetString(text.ToArray());
            }

            private int U16()
            {
                int value = BitConverter.ToUInt16(_Data, _Position);
                _Position += 2;
                return value;
            }
        }
    }
}
