// Stand-in MongoDB server, as no registry here serves one: it listens on 127.0.0.1, keeps documents
// in memory by database and collection, and speaks as much of the wire protocol as MongoDB.Driver
// needs for src's calls (an OP_QUERY handshake, then OP_MSG).
// Start: dotnet run --project stubs/MongoServer -- PORT   (27017 when no port is given)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

/// <summary>
/// Serves MongoDB commands from memory on a loopback port. Start accepts connections, and Serve
/// reads each message's header and body and picks out the command document and any document
/// sequences. Run then executes the command under one lock on the shared collections dictionary,
/// and Send frames the reply with the request's id. A collection exists only after its first
/// insert, and documents live only as long as the process.
/// </summary>
public static class MongoServer
{
	private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
	private static readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();

	public static void Main(string[] args)
	{
		TcpListener listener = Start(args.Length > 0 ? int.Parse(args[0]) : 27017);
		Console.WriteLine("Listening on " + listener.LocalEndpoint);
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>
	/// Listens on 127.0.0.1 at port (0 takes a free one) and serves each connection on its own thread.
	/// </summary>
	public static TcpListener Start(int port)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(() =>
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	private static void Serve(TcpClient client)
	{
		using NetworkStream stream = client.GetStream();
		BinaryReader reader = new BinaryReader(stream);
		try
		{
			while (true)
			{
				int length = reader.ReadInt32(), requestId = reader.ReadInt32();
				reader.ReadInt32();
				int opCode = reader.ReadInt32();
				byte[] body = reader.ReadBytes(length - 16);
				if (opCode == OpQuery)
				{
					// flags, the collection's name, numberToSkip and numberToReturn, then the query.
					int start = Array.IndexOf(body, (byte)0, 4) + 9;
					BsonDocument reply = Run(Document(body, start), new Dictionary<string, List<BsonDocument>>());
					// flags, cursor id and starting point, then one document returned.
					Send(stream, requestId, OpReply, new byte[16], BitConverter.GetBytes(1), reply.ToBson());
				}
				else if (opCode == OpMsg)
				{
					BsonDocument command = null;
					Dictionary<string, List<BsonDocument>> sequences = new Dictionary<string, List<BsonDocument>>();
					for (int pos = 4; pos < body.Length;)
					{
						byte kind = body[pos++];
						int size = BitConverter.ToInt32(body, pos);
						if (kind == 0)
							command = Document(body, pos);
						else
						{
							int nameEnd = Array.IndexOf(body, (byte)0, pos + 4);
							List<BsonDocument> documents = new List<BsonDocument>();
							for (int at = nameEnd + 1; at < pos + size; at += BitConverter.ToInt32(body, at))
								documents.Add(Document(body, at));
							sequences[Encoding.UTF8.GetString(body, pos + 4, nameEnd - pos - 4)] = documents;
						}
						pos += size;
					}
					Send(stream, requestId, OpMsg, new byte[5], Run(command, sequences).ToBson());
				}
			}
		}
		catch (IOException)
		{
		}
	}

	private static BsonDocument Document(byte[] bytes, int start)
	{
		return BsonSerializer.Deserialize<BsonDocument>(bytes[start..(start + BitConverter.ToInt32(bytes, start))]);
	}

	private static void Send(Stream stream, int responseTo, int opCode, params byte[][] parts)
	{
		byte[] body = parts.SelectMany(part => part).ToArray();
		byte[] message = [.. BitConverter.GetBytes(16 + body.Length), .. new byte[4], .. BitConverter.GetBytes(responseTo), .. BitConverter.GetBytes(opCode), .. body];
		stream.Write(message);
	}

	private static BsonDocument Run(BsonDocument command, Dictionary<string, List<BsonDocument>> sequences)
	{
		string name = command.GetElement(0).Name;
		try
		{
			// A copy taken under the lock, so a reply is not written out while another command changes it.
			lock (collections)
				return Execute(name, command, sequences).DeepClone().AsBsonDocument;
		}
		catch (Exception ex)
		{
			return new BsonDocument { { "ok", 0 }, { "errmsg", name + ": " + ex.Message } };
		}
	}

	private static BsonDocument Execute(string name, BsonDocument command, Dictionary<string, List<BsonDocument>> sequences)
	{
		string ns = command.GetValue("$db", "admin").AsString + "." + command[0];
		if (!collections.TryGetValue(ns, out List<BsonDocument> collection))
			collection = new List<BsonDocument>();
		List<BsonDocument> Argument(string field) => sequences.TryGetValue(field, out List<BsonDocument> documents)
			? documents : command[field].AsBsonArray.Select(value => value.AsBsonDocument).ToList();
		int n = 0;
		switch (name)
		{
			case "hello":
			case "isMaster":
			case "ismaster":
				return new BsonDocument
				{
					{ "ismaster", true }, { "isWritablePrimary", true }, { "helloOk", true },
					{ "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
					{ "localTime", DateTime.UtcNow }, { "connectionId", 1 }, { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "ok", 1 }
				};
			case "ping":
			case "endSessions":
			case "killCursors":
				return new BsonDocument("ok", 1);
			case "insert":
				List<BsonDocument> inserted = Argument("documents");
				collection.AddRange(inserted);
				collections[ns] = collection;
				return new BsonDocument { { "n", inserted.Count }, { "ok", 1 } };
			case "find":
				// Only the filter is applied here, and all matches go in the first batch with
				// cursor id 0. Sort, skip, limit and projection are ignored, where a MongoDB
				// server honours them.
				return Cursor(ns, collection.Where(document => Matches(document, command.GetValue("filter", new BsonDocument()).AsBsonDocument)));
			case "aggregate":
				IEnumerable<BsonDocument> rows = collection;
				foreach (BsonElement stage in command["pipeline"].AsBsonArray.Select(value => value.AsBsonDocument.GetElement(0)))
				{
					if (stage.Name == "$match")
						rows = rows.Where(document => Matches(document, stage.Value.AsBsonDocument)).ToList();
					else if (stage.Name == "$group" && stage.Value[1] == new BsonDocument("$sum", 1))
					{
						// The count that CountDocuments sends: one group under a constant key.
						int count = rows.Count();
						rows = count == 0 ? [] : [new BsonDocument { { "_id", stage.Value["_id"] }, { stage.Value.AsBsonDocument.GetElement(1).Name, count } }];
					}
					else
						throw new NotSupportedException("stage " + stage);
				}
				return Cursor(ns, rows);
			case "update":
				foreach (BsonDocument update in Argument("updates"))
				{
					int limit = update.GetValue("multi", false).ToBoolean() ? int.MaxValue : 1;
					foreach (BsonDocument document in collection.Where(document => Matches(document, update["q"].AsBsonDocument)).Take(limit))
					{
						// Only $set is applied and no document is ever upserted, unlike a MongoDB
						// server, which applies every update operator and inserts on upsert.
						document.Merge(update["u"]["$set"].AsBsonDocument, true);
						n++;
					}
				}
				return new BsonDocument { { "n", n }, { "nModified", n }, { "ok", 1 } };
			case "findAndModify":
				// $inc on the first match, answered with the document after it, as src asks ("new").
				BsonDocument found = collection.FirstOrDefault(document => Matches(document, command["query"].AsBsonDocument));
				foreach (BsonElement field in found == null ? [] : command["update"]["$inc"].AsBsonDocument)
					found[field.Name] = found[field.Name].ToInt32() + field.Value.ToInt32();
				return new BsonDocument { { "lastErrorObject", new BsonDocument("n", found == null ? 0 : 1) }, { "value", (BsonValue)found ?? BsonNull.Value }, { "ok", 1 } };
			case "delete":
				foreach (BsonDocument delete in Argument("deletes"))
				{
					int limit = delete["limit"].ToInt32() == 1 ? 1 : int.MaxValue;
					List<BsonDocument> hits = collection.Where(document => Matches(document, delete["q"].AsBsonDocument)).Take(limit).ToList();
					collection.RemoveAll(document => hits.Any(hit => ReferenceEquals(hit, document)));
					n += hits.Count;
				}
				return new BsonDocument { { "n", n }, { "ok", 1 } };
			default:
				return new BsonDocument { { "ok", 0 }, { "errmsg", "no such command: '" + name + "'" }, { "code", 59 } };
		}
	}

	private static BsonDocument Cursor(string ns, IEnumerable<BsonDocument> batch)
	{
		BsonDocument cursor = new BsonDocument { { "firstBatch", new BsonArray(batch) }, { "id", 0L }, { "ns", ns } };
		return new BsonDocument { { "cursor", cursor }, { "ok", 1 } };
	}

	/// <summary>
	/// Field equality, $lt, $ne and $in, several fields as AND, and $and; values in BSON's order,
	/// with a missing field as null.
	/// </summary>
	private static bool Matches(BsonDocument document, BsonDocument filter)
	{
		// Values of different types compare in BSON's type order, so a missing field, read as
		// null, passes $lt against a number. A MongoDB server compares only within one type and
		// would not match such a document.
		return filter.All(condition =>
		{
			if (condition.Name == "$and")
				return condition.Value.AsBsonArray.All(part => Matches(document, part.AsBsonDocument));
			BsonValue value = document.GetValue(condition.Name, BsonNull.Value);
			if (!(condition.Value is BsonDocument operators && operators.Names.All(op => op.StartsWith('$'))))
				return value.CompareTo(condition.Value) == 0;
			return operators.All(op => op.Name switch
			{
				"$lt" => value.CompareTo(op.Value) < 0,
				"$ne" => value.CompareTo(op.Value) != 0,
				"$in" => op.Value.AsBsonArray.Any(item => value.CompareTo(item) == 0),
				_ => throw new NotSupportedException("operator " + op.Name)
			});
		});
	}
}
