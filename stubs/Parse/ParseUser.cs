// Stand-in for the Parse SDK and its server (ParseUser, also standing in for the sign-in service): a new name is
// registered with its password on first log-in; after that only that password works. The current user is kept in the store.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseUser : ParseObject
	{
		internal ParseUser() : base("_User") { }

		public string Username => TryGetValue("username", out string name) ? name : null;

		public static ParseUser CurrentUser => ParseStore.Use(false, db => Public(db.Find("_User", db.CurrentUser)));

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
				return Task.FromException<ParseUser>(new ParseException("username/password required"));
			return ParseStore.Use(true, db => {
				ParseObject row = db.Rows("_User").Find(o => o.Get<string>("username") == username);
				if (row == null)
				{
					row = db.Add("_User");
					byte[] salt = RandomNumberGenerator.GetBytes(16);
					row.data["username"] = username;
					row.data["salt"] = Convert.ToBase64String(salt);
					row.data["passwordHash"] = Hash(salt, password);
				}
				else if (Hash(Convert.FromBase64String(row.Get<string>("salt")), password) != row.Get<string>("passwordHash"))
				{
					return Task.FromException<ParseUser>(new ParseException("invalid login parameters"));
				}
				db.CurrentUser = row.ObjectId;
				return Task.FromResult(Public(row));
			});
		}

		public static void LogOut()
		{
			ParseStore.Use(true, db => db.CurrentUser = null);
		}

		// The user as the client sees it: id and name, without the password fields.
		static ParseUser Public(ParseObject row)
		{
			if (row == null) return null;
			var user = (ParseUser)ParseStore.Pointer("_User", row.ObjectId);
			user.data["username"] = row.data["username"];
			return user;
		}

		static string Hash(byte[] salt, string password)
		{
			byte[] pw = Encoding.UTF8.GetBytes(password);
			byte[] all = new byte[salt.Length + pw.Length];
			salt.CopyTo(all, 0);
			pw.CopyTo(all, salt.Length);
			return Convert.ToHexString(SHA256.HashData(all));
		}
	}
}
