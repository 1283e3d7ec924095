// Stand-in for the Parse SDK and its server: ParseFile, saved into persistentDataPath/parse_files/<unique>_<name>.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseFile
	{
		readonly byte[] bytes;

		public ParseFile(string name, byte[] data, string mimeType = null)
		{
			Name = name;
			bytes = data;
		}

		internal ParseFile(string name, Uri url)
		{
			Name = name;
			Url = url;
		}

		// After saving, the server's unique name (as the SDK does).
		public string Name { get; private set; }

		public Uri Url { get; private set; }

		public Task SaveAsync()
		{
			string dir = ParseStore.FilesDir;
			Directory.CreateDirectory(dir);
			Name = Guid.NewGuid().ToString("N") + "_" + string.Join("_", Name.Split(Path.GetInvalidFileNameChars()));
			string path = Path.Combine(dir, Name);
			File.WriteAllBytes(path, bytes);
			Url = new Uri(path);
			return Task.CompletedTask;
		}
	}
}
