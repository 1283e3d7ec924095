using System;
using System.Security.Cryptography;
using System.Text;
using Parse;

/// <summary>
/// The studio's user singleton: hashing for server checks, portal world parsing and the signed-in
/// user's name.
/// </summary>
public class CylelinUser
{
	public class User
	{
		public string username;
	}

	static CylelinUser instance;

	public static CylelinUser Instance()
	{
		if (instance == null) instance = new CylelinUser();
		return instance;
	}

	// Null when signed out.
	public static User parseUser {
		get {
			ParseUser u = ParseUser.CurrentUser;
			return u != null ? new User { username = u.Username } : null;
		}
	}

	// Lower-case hex MD5 of the UTF-8 bytes; the server recomputes it as securityKey.
	public static string Md5Sum(string s)
	{
		return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
	}

	// Builds the portal world from a server "user_world" object.
	public static ModWorldData ParseModData(ParseObject o)
	{
		ModWorldData data = new ModWorldData();
		data.name = o.Get<string>("name");
		data.file = o.Get<ParseFile>("file");
		data.version = o.Get<int>("version");
		return data;
	}
}
