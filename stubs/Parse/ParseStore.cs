// Stand-in for the Parse SDK and its server: the server's rows, kept in one JSON file (persistentDataPath/parse_store.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Parse
{
	internal static class ParseStore
	{
		internal class Db
		{
			public string CurrentUser;
			public Dictionary<string, List<ParseObject>> Classes = new Dictionary<string, List<ParseObject>>();

			public List<ParseObject> Rows(string cls)
			{
				if (!Classes.TryGetValue(cls, out var rows)) Classes[cls] = rows = new List<ParseObject>();
				return rows;
			}

			public ParseObject Find(string cls, string id) => id == null ? null : Rows(cls).Find(o => o.ObjectId == id);

			public ParseObject Add(string cls)
			{
				var o = cls == "_User" ? new ParseUser() : new ParseObject(cls);
				o.ObjectId = NewId();
				o.createdAt = o.updatedAt = DateTime.UtcNow;
				Rows(cls).Add(o);
				return o;
			}
		}

		static readonly object gate = new object();
		static string cachePath;
		static DateTime cacheStamp;
		static Db cache;

		static string StorePath => Path.Combine(UnityEngine.Application.persistentDataPath, "parse_store.json");
		internal static string FilesDir => Path.Combine(UnityEngine.Application.persistentDataPath, "parse_files");

		// Runs f over the store (reloaded when the data folder or the file changed), then writes it back if save.
		internal static T Use<T>(bool save, Func<Db, T> f)
		{
			lock (gate)
			{
				string path = StorePath;
				DateTime stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
				if (cache == null || path != cachePath || stamp != cacheStamp)
				{
					cache = Load(path);
					cachePath = path;
					cacheStamp = stamp;
				}
				try
				{
					T result = f(cache);
					if (save)
					{
						Save(cache, path);
						cacheStamp = File.GetLastWriteTimeUtc(path);
					}
					return result;
				}
				catch
				{
					cache = null; // drop half-made changes
					throw;
				}
			}
		}

		static string NewId()
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var c = new char[10];
			for (int i = 0; i < c.Length; i++) c[i] = chars[Random.Shared.Next(chars.Length)];
			return new string(c);
		}

		static Db Load(string path)
		{
			var db = new Db();
			if (!File.Exists(path)) return db;
			var root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
			db.CurrentUser = (string)root["currentUser"];
			foreach (var cls in root["classes"].AsObject())
			{
				foreach (JsonObject r in cls.Value.AsArray())
				{
					var o = cls.Key == "_User" ? new ParseUser() : new ParseObject(cls.Key);
					o.ObjectId = (string)r["objectId"];
					o.createdAt = r["createdAt"].GetValue<DateTime>();
					o.updatedAt = r["updatedAt"].GetValue<DateTime>();
					foreach (var kv in r["fields"].AsObject()) o.data[kv.Key] = Decode(kv.Value);
					db.Rows(cls.Key).Add(o);
				}
			}
			return db;
		}

		static void Save(Db db, string path)
		{
			var classes = new JsonObject();
			foreach (var cls in db.Classes)
			{
				var rows = new JsonArray();
				foreach (var o in cls.Value)
				{
					var fields = new JsonObject();
					foreach (var kv in o.data) fields[kv.Key] = Encode(kv.Value);
					rows.Add(new JsonObject { ["objectId"] = o.ObjectId, ["createdAt"] = o.createdAt, ["updatedAt"] = o.updatedAt, ["fields"] = fields });
				}
				classes[cls.Key] = rows;
			}
			var root = new JsonObject { ["currentUser"] = db.CurrentUser, ["classes"] = classes };
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
		}

		static JsonNode Encode(object v)
		{
			switch (v)
			{
				case null: return null;
				case string s: return JsonValue.Create(s);
				case bool b: return JsonValue.Create(b);
				case ParseFile f: return new JsonObject { ["__type"] = "File", ["name"] = f.Name, ["url"] = f.Url?.AbsoluteUri };
				case ParseObject o: return new JsonObject { ["__type"] = "Pointer", ["className"] = o.className, ["objectId"] = o.ObjectId };
				case float or double: return JsonValue.Create(Convert.ToDouble(v));
				// Dates, lists and dictionaries, which Parse can store, reach Convert.ToInt64 here
				// and throw.
				default: return JsonValue.Create(Convert.ToInt64(v));
			}
		}

		static object Decode(JsonNode n)
		{
			if (n == null) return null;
			if (n is JsonObject o)
			{
				if ((string)o["__type"] == "File") return new ParseFile((string)o["name"], new Uri((string)o["url"]));
				return Pointer((string)o["className"], (string)o["objectId"]);
			}
			var v = n.AsValue();
			switch (v.GetValueKind())
			{
				case JsonValueKind.String: return v.GetValue<string>();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return v.TryGetValue(out long l) ? l : v.GetValue<double>();
			}
		}

		// A reference to a row, holding only its id (as the SDK's unfetched objects).
		internal static ParseObject Pointer(string cls, string id)
		{
			var o = cls == "_User" ? new ParseUser() : new ParseObject(cls);
			o.ObjectId = id;
			return o;
		}

		internal static bool IsNumber(object v, out double d)
		{
			bool num = v is long || v is int || v is double || v is float || v is short || v is decimal;
			d = num ? Convert.ToDouble(v) : 0;
			return num;
		}

		// Parse's ordering: numbers by value, strings ordinally, missing values first.
		internal static int Compare(object a, object b)
		{
			if (IsNumber(a, out double x) && IsNumber(b, out double y)) return x.CompareTo(y);
			if (a is string s && b is string t) return string.CompareOrdinal(s, t);
			return (a == null ? 0 : 1) - (b == null ? 0 : 1);
		}
	}
}
