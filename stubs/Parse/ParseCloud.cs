// Stand-in for the Parse SDK and its server: the cloud functions the game calls, run here over the store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseCloud
	{
		// The salt DRMFreePlatform.SubmitScore puts before the string it hashes into securityKey.
		const string ScoreSalt = "SCORE_HASH_SALT_PLACEHOLDER";
		const int DailyBoards = 7; // DRMFreePlatform.GetDailyLeaderboardHistoryCount

		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			try
			{
				object result = ParseStore.Use(name != "get_current_server_info", db => name switch {
					"get_current_server_info" => ServerInfo(db),
					"submit_score_single" => SubmitScore(db, parameters),
					"submit_user_world" => SubmitWorld(db, parameters),
					"submit_user_world_rating" => RateWorld(db, parameters),
					_ => throw new ParseException("Invalid function: " + name)
				});
				return Task.FromResult(result is T t ? t : (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				return Task.FromException<T>(e as ParseException ?? new ParseException(e.Message));
			}
		}

		// dateCode: days since 1970 (UTC); dateTimeLeft: ms to the next UTC midnight; leaderboardIndex: the day's slot
		// in the ring of daily boards; portalWorld: the most recently shared world, absent when there is none.
		static object ServerInfo(ParseStore.Db db)
		{
			DateTime now = DateTime.UtcNow;
			long day = (long)Math.Floor((now - DateTime.UnixEpoch).TotalDays);
			var info = new Dictionary<string, object> {
				["dateCode"] = day,
				["dateTimeLeft"] = (long)(DateTime.UnixEpoch.AddDays(day + 1) - now).TotalMilliseconds,
				["leaderboardIndex"] = (int)(day % DailyBoards),
				["leaderboardDailyCount"] = DailyBoards
			};
			ParseObject portal = db.Rows("user_world").OrderByDescending(o => o.createdAt).FirstOrDefault();
			if (portal != null) info["portalWorld"] = portal;
			return info;
		}

		// Keeps the user's best score per world and day; answers the user's rank on that day's board.
		static object SubmitScore(ParseStore.Db db, IDictionary<string, object> p)
		{
			ParseObject user = SignedInUser(db);
			string score = (string)p["score"], worldId = (string)p["world_id"];
			long dateCode = Convert.ToInt64(p["datecode"]);
			string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(ScoreSalt + score + user.ObjectId + dateCode))).ToLowerInvariant();
			if (hash != (string)p["securityKey"]) throw new ParseException("invalid security key");
			long value = long.Parse(score, CultureInfo.InvariantCulture);

			var board = db.Rows("highscore_single").Where(o => o.Get<string>("worldId") == worldId && o.Get<long>("dateCode") == dateCode).ToList();
			ParseObject row = board.Find(o => o.Get<ParseObject>("user").ObjectId == user.ObjectId);
			if (row == null || value > row.Get<long>("score"))
			{
				if (row == null)
				{
					board.Add(row = db.Add("highscore_single"));
					row.data["worldId"] = worldId;
					row.data["dateCode"] = dateCode;
					row.data["user"] = ParseStore.Pointer("_User", user.ObjectId);
				}
				row.data["score"] = value;
				row.data["username"] = user.Get<string>("username");
				row.data["version"] = Convert.ToDouble(p["version"]);
				row.updatedAt = DateTime.UtcNow;
			}
			long best = row.Get<long>("score");
			return board.Count(o => o.Get<long>("score") > best) + 1;
		}

		// Creates the user's shared world, or updates it when existingWorldID is one of the user's; answers its id.
		static object SubmitWorld(ParseStore.Db db, IDictionary<string, object> p)
		{
			ParseObject user = SignedInUser(db);
			p.TryGetValue("existingWorldID", out object existing);
			ParseObject row = db.Find("user_world", existing as string);
			if (row == null || row.Get<ParseObject>("user").ObjectId != user.ObjectId)
			{
				row = db.Add("user_world");
				row.data["user"] = ParseStore.Pointer("_User", user.ObjectId);
				row.data["version"] = 0L;
				row.data["rating"] = -1.0; // unrated
			}
			string fileName = (string)p["fileName"];
			row.data["file"] = new ParseFile(fileName, new Uri(Path.Combine(ParseStore.FilesDir, fileName)));
			row.data["name"] = p["name"];
			row.data["description"] = p["description"];
			row.data["username"] = user.Get<string>("username");
			row.data["version"] = row.Get<long>("version") + 1;
			row.updatedAt = DateTime.UtcNow;
			return row.ObjectId;
		}

		// Keeps one rating per user and world; the world's rating is their average. Answers the new average.
		static object RateWorld(ParseStore.Db db, IDictionary<string, object> p)
		{
			ParseObject user = SignedInUser(db);
			string worldId = (string)p["worldID"];
			ParseObject world = db.Find("user_world", worldId) ?? throw new ParseException("world not found: " + worldId);
			var ratings = db.Rows("user_world_rating").Where(o => o.Get<string>("worldId") == worldId).ToList();
			ParseObject mine = ratings.Find(o => o.Get<ParseObject>("user").ObjectId == user.ObjectId);
			if (mine == null)
			{
				ratings.Add(mine = db.Add("user_world_rating"));
				mine.data["worldId"] = worldId;
				mine.data["user"] = ParseStore.Pointer("_User", user.ObjectId);
			}
			mine.data["rating"] = Convert.ToDouble(p["rating"]);
			mine.updatedAt = DateTime.UtcNow;
			double average = ratings.Average(o => o.Get<double>("rating"));
			world.data["rating"] = average;
			world.updatedAt = DateTime.UtcNow;
			return average.ToString(CultureInfo.InvariantCulture);
		}

		static ParseObject SignedInUser(ParseStore.Db db) => db.Find("_User", db.CurrentUser) ?? throw new ParseException("user must be signed in");
	}
}
