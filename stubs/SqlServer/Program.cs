// SQL Server stand-in for ZenneVo's tests and example. It is not SQL Server: SQL Server can't be had
// on these machines. It is a TCP server on 127.0.0.1 speaking the part of TDS 7.4 that
// System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches, RPC calls of stored
// procedures, transaction manager requests), and it hands the SQL to SQLite (Microsoft.Data.Sqlite).
// SQLite has no procedures: CREATE PROCEDURE / DROP PROCEDURE are kept here, and a procedure's body
// (statements separated by ';') runs in SQLite with the call's parameters bound by name;
// "SELECT @name = expression, ..." sets a variable, which an output parameter returns.
//
//   dotnet run --project stubs/SqlServer -- PORT [DATABASE-FILE]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
	/// <summary>
	/// Procedures are kept in this process's memory and shared by every session, not stored in the
	/// database file. SQL Server keeps them in the database itself.
	/// </summary>
	public static readonly ConcurrentDictionary<string, string> Procedures = new(StringComparer.OrdinalIgnoreCase);
	public static string ConnectionString;

	static void Main(string[] args)
	{
		int port = int.Parse(args[0]);
		string file = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "zennevo-sqlserver.db");
		File.Delete(file);
		ConnectionString = "Data Source=" + file;
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, data in {file}");
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
		}
	}
}

class Session
{
	const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
	const ushort More = 0x01, Error = 0x02, Count = 0x10, Attention = 0x20;

	readonly TcpClient client;
	readonly Stream stream;
	SqliteConnection db;
	int packetSize = 4096;
	long transaction;
	static long lastTransaction;

	public Session(TcpClient client) { this.client = client; stream = client.GetStream(); }

	public void Run()
	{
		try
		{
			db = new SqliteConnection(Program.ConnectionString);
			db.Open();
			// SQL Server's OBJECT_ID(name): a number for a table that sqlite_master holds, else NULL.
			db.CreateFunction("OBJECT_ID", (string name) =>
			{
				using SqliteCommand find = new SqliteCommand("SELECT rowid FROM sqlite_master WHERE type = 'table' AND name = $name COLLATE NOCASE", db);
				find.Parameters.AddWithValue("$name", name);
				return (long?)find.ExecuteScalar();
			});
			while (Receive(out byte type, out byte status, out byte[] data))
			{
				MemoryStream response = new MemoryStream();
				BinaryWriter w = new BinaryWriter(response, Encoding.Unicode);
				if ((status & 0x18) != 0)
				{
					// a pooled connection reused: start clean
					EndTransaction("ROLLBACK");
					EnvChange(w, 18, new byte[0], new byte[0]);
				}
				BinaryReader r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
				switch (type)
				{
					case 0x12: PreLogin(w); break;
					case 0x10: Login(r, w); break;
					case 0x01: SkipHeaders(r); Batch(Encoding.Unicode.GetString(data, (int)r.BaseStream.Position, data.Length - (int)r.BaseStream.Position), w); break;
					case 0x03: SkipHeaders(r); Rpc(r, w); break;
					case 0x0E: SkipHeaders(r); TransactionRequest(r, w); break;
					case 0x06: DoneToken(w, Done, Attention, 0, 0); break;
					default: throw new NotSupportedException($"TDS packet type 0x{type:X2}");
				}
				Send(response.ToArray());
			}
		}
		catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException) { }
		catch (Exception e) { Console.Error.WriteLine(e); }
		finally
		{
			EndTransaction("ROLLBACK");
			db?.Dispose();
			client.Close();
		}
	}

	// One message: the payloads of its packets up to the one marked end of message.
	bool Receive(out byte type, out byte status, out byte[] data)
	{
		MemoryStream message = new MemoryStream();
		byte[] header = new byte[8];
		type = status = 0;
		bool first = true;
		while (true)
		{
			if (!ReadExactly(header)) { data = null; return false; }
			if (first) { type = header[0]; status = header[1]; first = false; }
			byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
			if (!ReadExactly(payload)) { data = null; return false; }
			message.Write(payload);
			if ((header[1] & 0x01) != 0) break;
		}
		data = message.ToArray();
		return true;
	}

	bool ReadExactly(byte[] buffer)
	{
		for (int read = 0, n; read < buffer.Length; read += n)
			if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
		return true;
	}

	void Send(byte[] data)
	{
		byte id = 1;
		int offset = 0;
		do
		{
			int n = Math.Min(packetSize - 8, data.Length - offset);
			bool last = offset + n == data.Length;
			byte[] packet = new byte[n + 8];
			packet[0] = 0x04;
			packet[1] = (byte)(last ? 0x01 : 0x00);
			packet[2] = (byte)((n + 8) >> 8);
			packet[3] = (byte)(n + 8);
			packet[6] = id++;
			Array.Copy(data, offset, packet, 8, n);
			stream.Write(packet);
			offset += n;
		} while (offset < data.Length);
	}

	static void SkipHeaders(BinaryReader r)
	{
		uint total = r.ReadUInt32();
		r.BaseStream.Position = total;
	}

	void PreLogin(BinaryWriter w)
	{
		// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator
		byte[][] options = { new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
		// The ENCRYPTION option answers "not supported", so a client that requires encryption
		// cannot connect. SQL Server can encrypt the connection.
		int offset = options.Length * 5 + 1;
		for (int i = 0; i < options.Length; i++)
		{
			w.Write((byte)i);
			w.Write((byte)(offset >> 8)); w.Write((byte)offset);
			w.Write((byte)0); w.Write((byte)options[i].Length);
			offset += options[i].Length;
		}
		w.Write((byte)0xFF);
		foreach (byte[] option in options) w.Write(option);
	}

	void Login(BinaryReader r, BinaryWriter w)
	{
		// No user name or password is read, so every LOGIN7 succeeds. SQL Server checks
		// credentials. Any database name is also accepted, and every session uses the same SQLite
		// file.
		r.BaseStream.Position = 8;
		int requested = r.ReadInt32();
		if (requested >= 512 && requested <= 32767) packetSize = requested;
		r.BaseStream.Position = 68;
		int dbOffset = r.ReadUInt16(), dbLength = r.ReadUInt16();
		r.BaseStream.Position = dbOffset;
		string database = dbLength > 0 ? new string(r.ReadChars(dbLength)) : "master";

		EnvChange(w, 1, BVarChar(database), BVarChar("master"));
		EnvChange(w, 7, TdsType.Collation, new byte[0]);
		EnvChange(w, 4, BVarChar(packetSize.ToString()), BVarChar(packetSize.ToString()));
		byte[] name = BVarChar("ZenneVo SQL Server stand-in");
		w.Write((byte)0xAD);
		w.Write((ushort)(1 + 4 + name.Length + 1 + 4));
		w.Write((byte)1);
		w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
		w.Write((byte)(name.Length / 2));
		w.Write(name);
		w.Write(new byte[] { 16, 0, 0x0F, 0xA0 });
		DoneToken(w, Done, 0, 0, 0);
	}

	static byte[] BVarChar(string s) => Encoding.Unicode.GetBytes(s);

	// ENVCHANGE with B_VARCHAR (database, packet size) or B_VARBYTE values.
	static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
	{
		bool text = type == 1 || type == 4;
		int newLength = text ? newValue.Length / 2 : newValue.Length, oldLength = text ? oldValue.Length / 2 : oldValue.Length;
		w.Write((byte)0xE3);
		w.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
		w.Write(type);
		w.Write((byte)newLength); w.Write(newValue);
		w.Write((byte)oldLength); w.Write(oldValue);
	}

	static void DoneToken(BinaryWriter w, byte token, ushort status, ushort command, long rows)
	{
		w.Write(token);
		w.Write(status);
		w.Write(command);
		w.Write(rows);
	}

	static void ErrorToken(BinaryWriter w, string message)
	{
		byte[] text = Encoding.Unicode.GetBytes(message), server = BVarChar("zennevo");
		w.Write((byte)0xAA);
		w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
		// Every error carries number 50000, state 1 and class 16, whatever went wrong. SQL Server
		// gives each kind of error its own number, so SqlException.Number differs here.
		w.Write(50000);
		w.Write((byte)1);
		w.Write((byte)16);
		w.Write((ushort)message.Length); w.Write(text);
		w.Write((byte)(server.Length / 2)); w.Write(server);
		w.Write((byte)0);
		w.Write(1);
	}

	void TransactionRequest(BinaryReader r, BinaryWriter w)
	{
		ushort request = r.ReadUInt16();
		byte[] descriptor = BitConverter.GetBytes(transaction);
		if (request == 5)
		{
			EndTransaction("ROLLBACK");
			new SqliteCommand("BEGIN", db).ExecuteNonQuery();
			transaction = Interlocked.Increment(ref lastTransaction);
			EnvChange(w, 8, BitConverter.GetBytes(transaction), new byte[0]);
		}
		else if (request == 7 || request == 8)
		{
			EndTransaction(request == 7 ? "COMMIT" : "ROLLBACK");
			EnvChange(w, (byte)(request == 7 ? 9 : 10), new byte[0], descriptor);
		}
		DoneToken(w, Done, 0, 0, 0);
	}

	void EndTransaction(string sql)
	{
		if (transaction == 0) return;
		transaction = 0;
		try { new SqliteCommand(sql, db).ExecuteNonQuery(); } catch (SqliteException) { }
	}

	static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+(?<name>[^\s(]+)(?<params>.*?)\s+AS\s+(?<body>.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
	static readonly Regex DropProcedure = new Regex(@"^\s*DROP\s+PROC(?:EDURE)?\s+(?<exists>IF\s+EXISTS\s+)?(?<name>\S+)\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

	static string ProcedureName(string name) => name.Split('.').Last().Trim('[', ']', '"');

	void Batch(string sql, BinaryWriter w)
	{
		Match create = CreateProcedure.Match(sql);
		if (create.Success)
		{
			if (!Program.Procedures.TryAdd(ProcedureName(create.Groups["name"].Value), create.Groups["body"].Value))
			{
				ErrorToken(w, $"There is already an object named '{create.Groups["name"].Value}' in the database.");
				DoneToken(w, Done, Error, 0, 0);
			}
			else DoneToken(w, Done, 0, 0, 0);
			return;
		}
		List<string> statements = Split(sql);
		Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < statements.Count; i++)
		{
			ushort more = i < statements.Count - 1 ? More : (ushort)0;
			try
			{
				Match drop = DropProcedure.Match(statements[i]);
				if (drop.Success)
				{
					if (!Program.Procedures.TryRemove(ProcedureName(drop.Groups["name"].Value), out _) && !drop.Groups["exists"].Success)
						throw new InvalidOperationException($"Cannot drop the procedure '{drop.Groups["name"].Value}', because it does not exist.");
					DoneToken(w, Done, more, 0, 0);
				}
				else Execute(statements[i], variables, w, Done, more);
			}
			catch (Exception e) when (e is SqliteException or InvalidOperationException)
			{
				ErrorToken(w, e.Message);
				DoneToken(w, Done, Error, 0, 0);
				return;
			}
		}
		if (statements.Count == 0) DoneToken(w, Done, 0, 0, 0);
	}

	void Rpc(BinaryReader r, BinaryWriter w)
	{
		ushort nameLength = r.ReadUInt16();
		// A call by procedure id throws, and the session closes. SQL Server runs such calls, which
		// SqlClient sends for sp_executesql.
		if (nameLength == 0xFFFF) throw new NotSupportedException("RPC by procedure id");
		string name = new string(r.ReadChars(nameLength));
		r.ReadUInt16();
		List<(string Name, bool Output, TdsType Type)> parameters = new();
		Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		string notSupplied = null;
		while (r.BaseStream.Position < r.BaseStream.Length)
		{
			string parameter = new string(r.ReadChars(r.ReadByte()));
			byte status = r.ReadByte();
			TdsType type = TdsType.Read(r);
			variables[parameter] = type.ReadValue(r);
			parameters.Add((parameter, (status & 0x01) != 0, type));
			// The default-value flag: no procedure here declares defaults, so the parameter is not supplied.
			if ((status & 0x02) != 0) notSupplied ??= parameter;
		}
		if (notSupplied != null)
		{
			ErrorToken(w, $"Procedure or function '{name}' expects parameter '{notSupplied}', which was not supplied.");
			DoneToken(w, DoneProc, Error, 0, 0);
			return;
		}

		if (!Program.Procedures.TryGetValue(ProcedureName(name), out string body))
		{
			ErrorToken(w, $"Could not find stored procedure '{name}'.");
			DoneToken(w, DoneProc, Error, 0, 0);
			return;
		}
		try
		{
			foreach (string statement in Split(body)) Execute(statement, variables, w, DoneInProc, More);
		}
		catch (Exception e) when (e is SqliteException or InvalidOperationException)
		{
			ErrorToken(w, e.Message);
			DoneToken(w, DoneProc, Error, 0, 0);
			return;
		}
		w.Write((byte)0x79);
		w.Write(0);
		for (int i = 0; i < parameters.Count; i++)
		{
			if (!parameters[i].Output) continue;
			byte[] paramName = BVarChar(parameters[i].Name);
			w.Write((byte)0xAC);
			w.Write((ushort)i);
			w.Write((byte)(paramName.Length / 2)); w.Write(paramName);
			w.Write((byte)0x01);
			w.Write(0u);
			w.Write((ushort)0x0001);
			parameters[i].Type.Write(w);
			parameters[i].Type.WriteValue(w, variables[parameters[i].Name]);
		}
		DoneToken(w, DoneProc, 0, 0, 0);
	}

	static readonly Regex Assignment = new Regex(@"^\s*(?<name>@\w+)\s*=(?!=)", RegexOptions.Singleline);
	static readonly Regex Variable = new Regex(@"@\w+");

	// Runs one statement in SQLite: its rows, or its count, go back to the client.
	void Execute(string statement, Dictionary<string, object> variables, BinaryWriter w, byte done, ushort more)
	{
		// SELECT @a = x, @b = y ... runs as SELECT x, y ... and sets the variables from its last row.
		List<string> assigned = new List<string>();
		Match select = Regex.Match(statement, @"^\s*SELECT\s+", RegexOptions.IgnoreCase);
		if (select.Success && Assignment.IsMatch(statement.Substring(select.Length)))
		{
			List<string> items = Split(statement.Substring(select.Length), ',');
			for (int i = 0; i < items.Count; i++)
			{
				Match m = Assignment.Match(items[i]);
				assigned.Add(m.Groups["name"].Value);
				items[i] = items[i].Substring(m.Length);
			}
			statement = "SELECT " + string.Join(",", items);
		}

		using SqliteCommand cmd = new SqliteCommand(statement, db);
		foreach (string name in Variable.Matches(statement).Select(m => m.Value).Distinct())
		{
			variables.TryGetValue(name, out object value);
			// Decimal values are bound as double, so digits beyond double precision are lost. SQL
			// Server keeps decimal values exact.
			cmd.Parameters.AddWithValue(name, value is decimal d ? (double)d : value ?? DBNull.Value);
		}
		using SqliteDataReader reader = cmd.ExecuteReader();
		if (reader.FieldCount == 0)
		{
			string verb = statement.TrimStart().Split(' ', 2)[0].ToUpperInvariant();
			ushort command = verb switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
			if (command == 0) DoneToken(w, done, more, 0, 0);
			else DoneToken(w, done, (ushort)(more | Count), command, reader.RecordsAffected);
			return;
		}

		List<object[]> rows = new List<object[]>();
		string[] declared = new string[reader.FieldCount];
		while (reader.Read())
		{
			object[] row = new object[reader.FieldCount];
			reader.GetValues(row);
			if (rows.Count == 0)
				for (int i = 0; i < declared.Length; i++) declared[i] = reader.GetDataTypeName(i);
			rows.Add(row);
		}
		if (assigned.Count > 0)
		{
			for (int i = 0; rows.Count > 0 && i < assigned.Count; i++) variables[assigned[i]] = rows[^1][i] is DBNull ? null : rows[^1][i];
			DoneToken(w, done, (ushort)(more | Count), 0xC1, rows.Count);
			return;
		}

		TdsType[] types = new TdsType[reader.FieldCount];
		w.Write((byte)0x81);
		w.Write((ushort)types.Length);
		for (int i = 0; i < types.Length; i++)
		{
			types[i] = TdsType.ForColumn(declared[i], rows.Select(row => row[i]));
			w.Write(0u);
			w.Write((ushort)0x0001);
			types[i].Write(w);
			byte[] name = BVarChar(reader.GetName(i));
			w.Write((byte)(name.Length / 2)); w.Write(name);
		}
		foreach (object[] row in rows)
		{
			w.Write((byte)0xD1);
			for (int i = 0; i < types.Length; i++) types[i].WriteValue(w, row[i]);
		}
		DoneToken(w, done, (ushort)(more | Count), 0xC1, rows.Count);
	}

	// Splits on a separator outside quotes, brackets and parentheses; drops empty parts.
	static List<string> Split(string text, char separator = ';')
	{
		List<string> parts = new List<string>();
		StringBuilder current = new StringBuilder();
		char quote = '\0';
		int depth = 0;
		foreach (char c in text)
		{
			if (quote != '\0') { if (c == quote) quote = '\0'; }
			else if (c == '\'' || c == '"') quote = c;
			else if (c == '[') quote = ']';
			else if (c == '(') depth++;
			else if (c == ')') depth--;
			else if (c == separator && depth == 0)
			{
				parts.Add(current.ToString());
				current.Clear();
				continue;
			}
			current.Append(c);
		}
		parts.Add(current.ToString());
		return separator == ';' ? parts.Where(p => p.Trim().Length > 0).ToList() : parts;
	}
}
