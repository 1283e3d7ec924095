// Stand-in for the Parse SDK and its server: ParseObject (a row of a class) and ParseQuery, evaluated over the stored rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		internal readonly string className;
		internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
		internal DateTime createdAt, updatedAt;

		internal ParseObject(string className) { this.className = className; }

		public string ObjectId { get; internal set; }

		public T Get<T>(string key)
		{
			if (!data.TryGetValue(key, out object v)) throw new KeyNotFoundException("Key " + key + " not found in " + className + ".");
			if (!Conv(v, out T r)) throw new InvalidCastException("Key " + key + " is not a " + typeof(T).Name + ".");
			return r;
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			result = default(T);
			return data.TryGetValue(key, out object v) && Conv(v, out result);
		}

		public static ParseQuery<ParseObject> GetQuery(string className) => new ParseQuery<ParseObject>(className);

		// Stored numbers come back as long or double; convert them to the numeric type asked for.
		internal static bool Conv<T>(object v, out T r)
		{
			r = default(T);
			if (v == null) return !typeof(T).IsValueType;
			if (v is T t) { r = t; return true; }
			try { r = (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture); return true; }
			catch (Exception) { return false; }
		}
	}

	// Immutable, as the SDK's: each call returns a new query.
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		readonly List<Func<ParseObject, bool>> filters;
		readonly string orderDesc;
		readonly int skip, limit;

		internal ParseQuery(string className) : this(className, new List<Func<ParseObject, bool>>(), null, 0, -1) { }

		ParseQuery(string className, List<Func<ParseObject, bool>> filters, string orderDesc, int skip, int limit)
		{
			this.className = className;
			this.filters = filters;
			this.orderDesc = orderDesc;
			this.skip = skip;
			this.limit = limit;
		}

		ParseQuery<T> Where(Func<ParseObject, bool> f) => new ParseQuery<T>(className, new List<Func<ParseObject, bool>>(filters) { f }, orderDesc, skip, limit);

		public ParseQuery<T> WhereEqualTo(string key, object value) => Where(o => o.data.TryGetValue(key, out object v)
			&& (ParseStore.IsNumber(v, out double a) && ParseStore.IsNumber(value, out double b) ? a == b : Equals(v, value)));

		public ParseQuery<T> WhereMatches(string key, string regex) => Where(o => o.data.TryGetValue(key, out object v) && v is string s && Regex.IsMatch(s, regex));

		public ParseQuery<T> OrderByDescending(string key) => new ParseQuery<T>(className, filters, key, skip, limit);

		public ParseQuery<T> Skip(int count) => new ParseQuery<T>(className, filters, orderDesc, count, limit);

		public ParseQuery<T> Limit(int count) => new ParseQuery<T>(className, filters, orderDesc, skip, count);

		/// <summary>
		/// The returned task has already completed, since the rows are read synchronously from the
		/// local store rather than fetched from a server.
		/// </summary>
		public Task<IEnumerable<T>> FindAsync()
		{
			return Task.FromResult<IEnumerable<T>>(ParseStore.Use(false, db => {
				IEnumerable<ParseObject> rows = db.Rows(className).Where(o => filters.All(f => f(o)));
				if (orderDesc != null) rows = rows.OrderByDescending(o => o.data.GetValueOrDefault(orderDesc), Comparer<object>.Create(ParseStore.Compare));
				rows = rows.Skip(skip);
				// With no Limit, every matching row comes back, whereas a Parse server returns at
				// most 100 rows by default.
				if (limit >= 0) rows = rows.Take(limit);
				return rows.Cast<T>().ToList();
			}));
		}
	}
}
