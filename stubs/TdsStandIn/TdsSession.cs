// Stand-in for SQL Server: one client connection. Reads TDS messages (PRELOGIN, LOGIN7,
// SQL_BATCH, RPC sp_executesql), runs their SQL unchanged on PostgreSQL, and answers with TDS
// tokens. The login is not checked, nothing is encrypted and no transaction requests are taken.
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

sealed class TdsSession(TcpClient client, string pgConnectionString)
{
	const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Login7 = 0x10, PreLogin = 0x12;
	const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F, NVarChar = 0xE7;
	const ushort DoneError = 0x02, DoneCount = 0x10, CurCmdSelect = 0xC1;
	const int PacketSize = 4096;
	const string ServerName = "TdsStandIn";
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

	readonly NetworkStream stream = client.GetStream();
	NpgsqlConnection? db;
	byte packetId;

	public void Run()
	{
		try
		{
			while (ReadMessage(out byte type, out byte[] body))
			{
				switch (type)
				{
					case PreLogin:
						// VERSION (16.0) and ENCRYPTION = 2, not supported.
						Send(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
						break;
					case Login7:
						Send(Login());
						break;
					case SqlBatch:
						int headers = BitConverter.ToInt32(body, 0);
						Send(Execute(Encoding.Unicode.GetString(body, headers, body.Length - headers), []));
						break;
					case Rpc:
						Send(ExecuteRpc(body));
						break;
					// Any other message ends the session with no reply, whereas SQL Server would
					// answer it, for example an attention with a DONE token.
					default:
						Console.Error.WriteLine($"TDS message type 0x{type:X2} is not supported");
						return;
				}
			}
		}
		catch (Exception e) when (e is IOException or SocketException)
		{
		}
		finally
		{
			db?.Dispose();
			client.Dispose();
		}
	}

	bool ReadMessage(out byte type, out byte[] body)
	{
		var message = new MemoryStream();
		var header = new byte[8];
		type = 0;
		body = [];
		do
		{
			if (stream.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8)
				return false;
			type = header[0];
			var part = new byte[(header[2] << 8 | header[3]) - 8];
			stream.ReadExactly(part);
			message.Write(part);
		} while ((header[1] & 0x01) == 0);
		body = message.ToArray();
		return true;
	}

	void Send(byte[] payload)
	{
		int offset = 0;
		do
		{
			int size = Math.Min(PacketSize - 8, payload.Length - offset);
			bool last = offset + size == payload.Length;
			int length = size + 8;
			stream.Write([Reply, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, ++packetId, 0]);
			stream.Write(payload, offset, size);
			offset += size;
		} while (offset < payload.Length);
	}

	byte[] Login()
	{
		try
		{
			db = new NpgsqlConnection(pgConnectionString);
			db.Open();
		}
		catch (Exception e)
		{
			return ErrorReply(e.Message);
		}
		// SQL Server also sends ENVCHANGE tokens for the database, the language and the packet
		// size, but this stub sends only the collation and keeps to 4096-byte packets whatever
		// size the client asked for.
		var w = new BinaryWriter(new MemoryStream());
		// ENVCHANGE 7: the SQL collation, which SqlClient writes into its NVARCHAR parameters.
		w.Write((byte)0xE3);
		w.Write((ushort)8);
		w.Write((byte)7);
		w.Write((byte)5);
		w.Write(Collation);
		w.Write((byte)0);
		// LOGINACK: T-SQL interface, TDS 7.4.
		w.Write((byte)0xAD);
		w.Write((ushort)(1 + 4 + 1 + ServerName.Length * 2 + 4));
		w.Write((byte)1);
		w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
		WriteBVarChar(w, ServerName);
		w.Write(new byte[] { 16, 0, 0, 0 });
		WriteDone(w, 0, 0, 0);
		return ToArray(w);
	}

	/// <summary>An RPC of sp_executesql: the statement, its declarations, then its values.</summary>
	byte[] ExecuteRpc(byte[] body)
	{
		var r = new BinaryReader(new MemoryStream(body));
		r.BaseStream.Position = r.ReadInt32();
		// SQL Server runs any stored procedure called by name or number, but this stub accepts
		// only procedure number 10, sp_executesql, and answers any other call with an error.
		if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
			return ErrorReply("Only sp_executesql is supported");
		r.ReadUInt16();

		string sql = "";
		var parameters = new List<NpgsqlParameter>();
		for (int i = 0; r.BaseStream.Position < body.Length; i++)
		{
			string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
			// The status byte is ignored, so output parameters get no values back, unlike SQL
			// Server, which returns them in RETURNVALUE tokens.
			r.ReadByte(); // status
			byte type = r.ReadByte();
			// TYPE_INFO: NVARCHAR's maximum length and collation, the other types' maximum length.
			NpgsqlDbType dbType;
			switch (type)
			{
				case NVarChar: dbType = NpgsqlDbType.Text; r.ReadBytes(2 + Collation.Length); break;
				case BitN: dbType = NpgsqlDbType.Boolean; r.ReadByte(); break;
				case FltN: dbType = NpgsqlDbType.Double; r.ReadByte(); break;
				case MoneyN: dbType = NpgsqlDbType.Numeric; r.ReadByte(); break;
				case DateTimN: dbType = NpgsqlDbType.Timestamp; r.ReadByte(); break;
				default: return ErrorReply($"Parameter type 0x{type:X2} is not supported");
			}
			object value = ReadValue(r, type);
			if (i == 0)
				sql = (string)value;
			else if (i > 1)
				parameters.Add(new NpgsqlParameter(name, dbType) { Value = value });
		}
		return Execute(sql, parameters);
	}

	static object ReadValue(BinaryReader r, byte type)
	{
		if (type == NVarChar)
		{
			ushort length = r.ReadUInt16();
			return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
		}
		// The other types give their value's length first: 0 for a null.
		if (r.ReadByte() == 0)
			return DBNull.Value;
		switch (type)
		{
			case BitN:
				return r.ReadByte() != 0;
			case FltN:
				return r.ReadDouble();
			case MoneyN:
				return ((long)r.ReadInt32() << 32 | r.ReadUInt32()) / 10000m;
			default:
				// DATETIME: days since 1900-01-01, then three-hundredths of a second since midnight.
				DateTime day = BaseDate.AddDays(r.ReadInt32());
				return day.AddTicks((long)Math.Round(r.ReadUInt32() * 100000L / 3.0));
		}
	}

	/// <summary>Runs one statement on PostgreSQL: COLMETADATA and ROWs for a result, then DONE.</summary>
	byte[] Execute(string sql, List<NpgsqlParameter> parameters)
	{
		var w = new BinaryWriter(new MemoryStream());
		try
		{
			var statement = new NpgsqlBatchCommand(sql);
			statement.Parameters.AddRange(parameters.ToArray());
			using var batch = new NpgsqlBatch(db) { BatchCommands = { statement } };
			using (var reader = batch.ExecuteReader())
			{
				// Column metadata goes out even when no row matches.
				if (reader.FieldCount > 0)
				{
					var types = WriteColumns(w, reader);
					while (reader.Read())
					{
						w.Write((byte)0xD1);
						for (int i = 0; i < types.Length; i++)
							WriteValue(w, types[i], reader.GetValue(i));
					}
				}
			}
			// SqlClient counts the rows of a DONE whose command is not SELECT as rows affected.
			ushort curCmd = statement.StatementType switch
			{
				StatementType.Select => CurCmdSelect,
				StatementType.Insert => 0xC3,
				StatementType.Delete => 0xC4,
				StatementType.Update => 0xC5,
				_ => 0,
			};
			WriteDone(w, DoneCount, curCmd, Math.Max(statement.RecordsAffected, 0));
			return ToArray(w);
		}
		catch (Exception e) when (e is NpgsqlException or InvalidCastException or NotSupportedException)
		{
			return ErrorReply(e.Message);
		}
	}

	static (byte Type, byte Size)[] WriteColumns(BinaryWriter w, NpgsqlDataReader reader)
	{
		var types = new (byte Type, byte Size)[reader.FieldCount];
		w.Write((byte)0x81);
		w.Write((ushort)types.Length);
		for (int i = 0; i < types.Length; i++)
		{
			// SQL Server describes a decimal column with its own precision and scale, but here
			// every decimal goes out as money, so values are rounded to four decimal places.
			types[i] = Type.GetTypeCode(reader.GetFieldType(i)) switch
			{
				TypeCode.Int16 => (IntN, 2),
				TypeCode.Int32 => (IntN, 4),
				TypeCode.Int64 => (IntN, 8),
				TypeCode.Single or TypeCode.Double => (FltN, 8),
				TypeCode.Decimal => (MoneyN, 8),
				TypeCode.Boolean => (BitN, 1),
				TypeCode.DateTime => (DateTimN, 8),
				_ => (NVarChar, 0),
			};
			w.Write(0u);
			w.Write((ushort)0x0009);
			w.Write(types[i].Type);
			if (types[i].Type == NVarChar)
			{
				w.Write((ushort)8000);
				w.Write(Collation);
			}
			else
			{
				w.Write(types[i].Size);
			}
			WriteBVarChar(w, reader.GetName(i));
		}
		return types;
	}

	static void WriteValue(BinaryWriter w, (byte Type, byte Size) column, object value)
	{
		if (value is DBNull)
		{
			if (column.Type == NVarChar)
				w.Write((ushort)0xFFFF);
			else
				w.Write((byte)0);
			return;
		}
		if (column.Type != NVarChar)
			w.Write(column.Size);
		switch (column.Type)
		{
			case IntN:
				if (column.Size == 2) w.Write(Convert.ToInt16(value));
				else if (column.Size == 4) w.Write(Convert.ToInt32(value));
				else w.Write(Convert.ToInt64(value));
				break;
			case FltN:
				w.Write(Convert.ToDouble(value));
				break;
			case MoneyN:
				long money = (long)Math.Round((decimal)value * 10000);
				w.Write((int)(money >> 32));
				w.Write((uint)money);
				break;
			case BitN:
				w.Write((bool)value);
				break;
			case DateTimN:
				var date = (DateTime)value;
				w.Write((date.Date - BaseDate).Days);
				w.Write((uint)Math.Min(Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0), 25919999));
				break;
			default:
				byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
				w.Write((ushort)text.Length);
				w.Write(text);
				break;
		}
	}

	static byte[] ErrorReply(string message)
	{
		var w = new BinaryWriter(new MemoryStream());
		WriteError(w, message);
		WriteDone(w, DoneError, 0, 0);
		return ToArray(w);
	}

	/// <summary>ERROR token: number 50000, state 1, class 16, so that SqlClient throws SqlException.</summary>
	static void WriteError(BinaryWriter w, string message)
	{
		w.Write((byte)0xAA);
		w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + ServerName.Length * 2 + 1 + 4));
		// SQL Server sends each error's own number and severity, but here every failure,
		// PostgreSQL's included, gives 50000 and class 16.
		w.Write(50000);
		w.Write((byte)1);
		w.Write((byte)16);
		w.Write((ushort)message.Length);
		w.Write(Encoding.Unicode.GetBytes(message));
		WriteBVarChar(w, ServerName);
		WriteBVarChar(w, "");
		w.Write(1);
	}

	static void WriteDone(BinaryWriter w, ushort status, ushort curCmd, long rows)
	{
		w.Write((byte)0xFD);
		w.Write(status);
		w.Write(curCmd);
		w.Write(rows);
	}

	static void WriteBVarChar(BinaryWriter w, string text)
	{
		w.Write((byte)text.Length);
		w.Write(Encoding.Unicode.GetBytes(text));
	}

	static byte[] ToArray(BinaryWriter w) => ((MemoryStream)w.BaseStream).ToArray();
}
