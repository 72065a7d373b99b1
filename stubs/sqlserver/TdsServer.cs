// Stand-in for Microsoft SQL Server, for the tests and the example of ZallaDor.eSojka.Common on
// machines that have none. It listens on 127.0.0.1, port 1433 unless another is given, and speaks
// the part of TDS 7.4 that Mono's System.Data.SqlClient uses: PRELOGIN without encryption; LOGIN7,
// accepted as it comes (a Kerberos token included) for master and the licence database, refused
// for any other; SQL batches, where one that creates a database starts LicenceDatabase afresh
// under its name and all else is accepted; and RPC calls of the eSojka stored procedures, which
// LicenceDatabase computes from its tables in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
	public class TdsServer
	{
		const int packetSize = 4096;
		static readonly LicenceDatabase database = new LicenceDatabase();
		// the licence database of db_structure.sql is there from the start, under the name of
		// the last CREATE DATABASE batch after that
		static string databaseName = "eSojka";
		// collation Czech_CI_AS (LCID 0x405, code page 1250), in which varchar text travels
		static readonly byte[] collation = { 0x05, 0x04, 0xD0, 0x00, 0x00 };
		static readonly Encoding ansi = Encoding.GetEncoding(1250);

		public static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 1433);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread thread = new Thread(() => Serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		static void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					Stream stream = client.GetStream();
					byte type;
					byte[] message;
					while ((message = ReadMessage(stream, out type)) != null)
					{
						TokenWriter reply = new TokenWriter();
						// Messages are served in any order, so a batch or RPC sent before LOGIN7
						// gets an answer here. SQL Server runs neither before a login.
						if (type == 0x12)
							PreLogin(reply);
						else if (type == 0x10)
							Login(message, reply);
						else if (type == 0x01)
							Batch(message, reply);
						else if (type == 0x03)
							Rpc(message, reply);
						else
							reply.Done(0xFD, type == 0x06 ? 0x20 : 0x02, 0);
						WriteMessage(stream, reply.ToArray());
					}
				}
				catch (IOException)
				{
				}
			}
		}

		// A message: packets of an 8-byte header and data, the last one with status bit 0x01.
		static byte[] ReadMessage(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!ReadFully(stream, header, 8))
					return null;
				type = header[0];
				byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(stream, data, data.Length))
					return null;
				message.Write(data, 0, data.Length);
			}
			while ((header[1] & 0x01) == 0);
			return message.ToArray();
		}

		static bool ReadFully(Stream stream, byte[] buffer, int count)
		{
			for (int read = 0, n; read < count; read += n)
				if ((n = stream.Read(buffer, read, count - read)) <= 0)
					return false;
			return true;
		}

		static void WriteMessage(Stream stream, byte[] message)
		{
			int offset = 0;
			for (byte packet = 1; ; packet++)
			{
				int length = Math.Min(packetSize - 8, message.Length - offset);
				bool last = offset + length == message.Length;
				int total = length + 8;
				byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)(total >> 8), (byte)total, 0, 0, packet, 0 };
				stream.Write(header, 0, 8);
				stream.Write(message, offset, length);
				offset += length;
				if (last)
					break;
			}
			stream.Flush();
		}

		// Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID and MARS (off).
		static void PreLogin(TokenWriter w)
		{
			byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				w.Byte(i);
				w.UInt16BigEndian(offset);
				w.UInt16BigEndian(options[i].Length);
				offset += options[i].Length;
			}
			w.Byte(0xFF);
			foreach (byte[] option in options)
				w.Bytes(option);
		}

		static void Login(byte[] m, TokenWriter w)
		{
			// The user name, password and any SSPI token in LOGIN7 are never read, so every login
			// to an allowed database succeeds, whereas SQL Server checks them.
			int offset = BitConverter.ToUInt16(m, 68), length = BitConverter.ToUInt16(m, 70);
			string catalog = length > 0 ? Encoding.Unicode.GetString(m, offset, length * 2) : "master";
			if (!catalog.Equals("master", StringComparison.OrdinalIgnoreCase) && !catalog.Equals(databaseName, StringComparison.OrdinalIgnoreCase))
			{
				w.Error(18456, "Login failed: cannot open database \"" + catalog + "\" requested by the login.", "");
				w.Done(0xFD, 0x02, 0);
				return;
			}
			w.EnvChange(1, catalog, "master");
			TokenWriter body = new TokenWriter();
			body.Byte(7);
			body.Byte(collation.Length);
			body.Bytes(collation);
			body.Byte(0);
			w.Token(0xE3, body);
			body = new TokenWriter();
			body.Byte(1);
			body.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			body.BVarChar("SQL Server stand-in");
			body.Bytes(new byte[] { 11, 0, 0, 0 });
			w.Token(0xAD, body);
			w.Done(0xFD, 0, 0);
		}

		static void Batch(byte[] m, TokenWriter w)
		{
			int headers = BitConverter.ToInt32(m, 0);
			string text = Encoding.Unicode.GetString(m, headers, m.Length - headers);
			Match create = Regex.Match(text, @"\bCREATE\s+DATABASE\s+\[?(\w+)", RegexOptions.IgnoreCase);
			if (create.Success)
			{
				// In SQL Server, CREATE DATABASE adds a database and fails with error 1801 on a
				// name already in use. Here the one set of tables is emptied and takes the new
				// name, whatever name comes.
				databaseName = create.Groups[1].Value;
				database.Create();
			}
			// Apart from CREATE DATABASE, the batch text is not run at all and every batch gets a
			// plain DONE, whereas SQL Server executes it.
			w.Done(0xFD, 0, 0);
		}

		class Parameter
		{
			public string Name;
			public bool Output;
			public byte Type;
			public int MaxLength;
		}

		static void Rpc(byte[] m, TokenWriter w)
		{
			int at = BitConverter.ToInt32(m, 0);
			int nameLength = BitConverter.ToUInt16(m, at);
			// A procedure sent by ProcID (0xFFFF), such as sp_executesql, gets the name '#'
			// followed by its ID, which LicenceDatabase rejects with error 2812, whereas SQL
			// Server runs the system procedure.
			string procedure = nameLength == 0xFFFF ? "#" + BitConverter.ToUInt16(m, at + 2)
				: Encoding.Unicode.GetString(m, at + 2, nameLength * 2);
			at += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
			List<Parameter> parameters = new List<Parameter>();
			Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			List<ResultSet> results;
			try
			{
				while (at < m.Length)
				{
					Parameter p = new Parameter();
					p.Name = Encoding.Unicode.GetString(m, at + 1, m[at] * 2);
					at += 1 + m[at] * 2;
					p.Output = (m[at++] & 0x01) != 0;
					p.Type = m[at++];
					values[p.Name.TrimStart('@')] = ReadValue(m, ref at, p);
					parameters.Add(p);
				}
				results = database.Execute(procedure, values);
			}
			catch (DatabaseError e)
			{
				w.Error(e.Number, e.Message, procedure);
				w.Done(0xFE, 0x02, 0);
				return;
			}
			foreach (ResultSet result in results)
			{
				w.Byte(0x81);
				w.UInt16(result.Columns.Length);
				foreach (Column column in result.Columns)
				{
					w.Int32(0);
					// Every column is flagged nullable with user type 0, whatever the table
					// defines, whereas SQL Server reports each column's real nullability.
					w.UInt16(0x0001);
					WriteTypeInfo(w, column.Type, column.MaxLength);
					w.BVarChar(column.Name);
				}
				foreach (object[] row in result.Rows)
				{
					w.Byte(0xD1);
					for (int i = 0; i < row.Length; i++)
						WriteValue(w, result.Columns[i].Type, result.Columns[i].MaxLength, row[i]);
				}
				w.Done(0xFF, 0x11, result.Rows.Count);
			}
			w.Byte(0x79);
			// The return status is always 0 here, whereas SQL Server sends the value the procedure
			// returned.
			w.Int32(0);
			for (int i = 0; i < parameters.Count; i++)
			{
				Parameter p = parameters[i];
				if (!p.Output)
					continue;
				w.Byte(0xAC);
				w.UInt16(i);
				w.BVarChar(p.Name);
				w.Byte(0x01);
				w.Int32(0);
				w.UInt16(0x0001);
				WriteTypeInfo(w, p.Type, p.MaxLength);
				WriteValue(w, p.Type, p.MaxLength, values[p.Name.TrimStart('@')]);
			}
			w.Done(0xFE, 0, 0);
		}

		// TYPE_INFO and value of the types that the client sends; null for SQL NULL
		static object ReadValue(byte[] m, ref int at, Parameter p)
		{
			switch (p.Type)
			{
				case 0x26: // INTN
				case 0x68: // BITN
				case 0x6F: // DATETIMN
					p.MaxLength = m[at++];
					int length = m[at++];
					at += length;
					if (length == 0)
						return null;
					if (p.Type == 0x68)
						return m[at - 1] != 0;
					if (p.Type == 0x6F)
						return ToDateTime(BitConverter.ToInt32(m, at - 8), BitConverter.ToUInt32(m, at - 4));
					return length == 8 ? BitConverter.ToInt64(m, at - 8) : length == 4 ? BitConverter.ToInt32(m, at - 4)
						: length == 2 ? BitConverter.ToInt16(m, at - 2) : (object)m[at - 1];
				case 0xA7: // BIGVARCHAR
				case 0xE7: // NVARCHAR
					p.MaxLength = BitConverter.ToUInt16(m, at);
					at += 2 + collation.Length;
					MemoryStream text = new MemoryStream();
					if (p.MaxLength == 0xFFFF)
					{
						if (BitConverter.ToUInt64(m, at) == ulong.MaxValue)
						{
							at += 8;
							return null;
						}
						at += 8;
						for (int chunk; (chunk = BitConverter.ToInt32(m, at)) != 0; at += 4 + chunk)
							text.Write(m, at + 4, chunk);
						at += 4;
					}
					else
					{
						int size = BitConverter.ToUInt16(m, at);
						at += 2;
						if (size == 0xFFFF)
							return null;
						text.Write(m, at, size);
						at += size;
					}
					return (p.Type == 0xA7 ? ansi : Encoding.Unicode).GetString(text.ToArray());
				default:
					throw new DatabaseError(8016, "TDS type 0x" + p.Type.ToString("X2") + " is not supported by the stand-in.");
			}
		}

		static void WriteTypeInfo(TokenWriter w, byte type, int maxLength)
		{
			w.Byte(type);
			if (type == 0xA7 || type == 0xE7)
			{
				w.UInt16(maxLength);
				w.Bytes(collation);
			}
			else
				w.Byte(maxLength);
		}

		static void WriteValue(TokenWriter w, byte type, int maxLength, object value)
		{
			if (type == 0xA7 || type == 0xE7)
			{
				byte[] text = value == null ? new byte[0] : (type == 0xA7 ? ansi : Encoding.Unicode).GetBytes((string)value);
				w.UInt16(value == null ? 0xFFFF : text.Length);
				w.Bytes(text);
				return;
			}
			if (value == null)
			{
				w.Byte(0);
				return;
			}
			w.Byte(maxLength);
			if (type == 0x68)
				w.Byte(Convert.ToBoolean(value) ? 1 : 0);
			else if (type == 0x6F)
			{
				TimeSpan since1900 = (DateTime)value - new DateTime(1900, 1, 1);
				w.Int32(since1900.Days);
				w.Bytes(BitConverter.GetBytes((uint)Math.Round((since1900 - TimeSpan.FromDays(since1900.Days)).Ticks * 300.0 / TimeSpan.TicksPerSecond)));
			}
			else if (maxLength == 8)
				w.Bytes(BitConverter.GetBytes(Convert.ToInt64(value)));
			else
				w.Int32(Convert.ToInt32(value));
		}

		static DateTime ToDateTime(int days, uint ticks300)
		{
			return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks300 * (double)TimeSpan.TicksPerSecond / 300));
		}
	}

	// Tokens of a reply, little-endian as TDS has them.
	public class TokenWriter
	{
		readonly MemoryStream stream = new MemoryStream();

		public void Byte(int value) { stream.WriteByte((byte)value); }
		public void Bytes(byte[] value) { stream.Write(value, 0, value.Length); }
		public void UInt16(int value) { Byte(value); Byte(value >> 8); }
		public void UInt16BigEndian(int value) { Byte(value >> 8); Byte(value); }
		public void Int32(int value) { Bytes(BitConverter.GetBytes(value)); }
		public void BVarChar(string value) { Byte(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }
		public void UsVarChar(string value) { UInt16(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }
		public byte[] ToArray() { return stream.ToArray(); }

		public void Token(int type, TokenWriter body)
		{
			byte[] data = body.ToArray();
			Byte(type);
			UInt16(data.Length);
			Bytes(data);
		}

		public void EnvChange(int type, string newValue, string oldValue)
		{
			TokenWriter body = new TokenWriter();
			body.Byte(type);
			body.BVarChar(newValue);
			body.BVarChar(oldValue);
			Token(0xE3, body);
		}

		public void Error(int number, string message, string procedure)
		{
			TokenWriter body = new TokenWriter();
			body.Int32(number);
			body.Byte(1);
			body.Byte(16);
			body.UsVarChar(message);
			body.BVarChar("SQL Server stand-in");
			body.BVarChar(procedure);
			body.Int32(1);
			Token(0xAA, body);
		}

		public void Done(int token, int status, long rowCount)
		{
			Byte(token);
			UInt16(status);
			UInt16(token == 0xFF ? 0xC1 : 0);
			Bytes(BitConverter.GetBytes(rowCount));
		}
	}
}
