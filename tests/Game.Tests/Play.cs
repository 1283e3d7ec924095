using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Runs the launcher as a player would: a fresh process on a data folder of the test's own, fed
/// typed commands, and returns all it printed.
/// </summary>
public class Play : IDisposable
{
	// Start-up to the main menu: signed in as alice (registered on first use), or through Cancel.
	public const string SignIn = "frames 60; input username alice; input password secret; click loginOkButton; frames 300; ";
	public const string SignedOut = "frames 60; click loginCancelButton; frames 300; ";
	// Main menu → Play → the first world, Basic: a round starts.
	public const string PlayBasic = "click modeList/0; frames 60; click buttonGrid/0; ";
	// Main menu → Level Editor → the first of the user's worlds → Edit.
	public const string EditUserWorld = "click modeList/2; frames 30; click nextWorldBtn; frames 5; click buttonGrid/0; frames 10; ";
	// From the main menu: Options → Sign Out → Sign In as bob → back to the main menu.
	public const string SwitchToBob = "click modeList/4; frames 5; click LogInOutButton; frames 3; click LogInOutButton; frames 2; "
		+ "input username bob; input password pw; click loginOkButton; frames 30; click optionsBackBtn; frames 5; ";

	// The level cheat on the Options screen (hold L+U, type the level), then back to the main menu.
	public static string ToLevel(int level) => "click modeList/4; frames 5; key L+U; input inputBox " + level + "; click okButton; frames 2; click okButton; click optionsBackBtn; frames 3; ";

	public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	// Extra environment settings for the launcher (e.g. WWW_URL_MAP, UNITY_DEVELOPMENT_BUILD).
	public readonly System.Collections.Generic.Dictionary<string, string> Env = new System.Collections.Generic.Dictionary<string, string>();

	public string Run(string commands, params string[] args)
	{
		string dll = Path.Combine(AppContext.BaseDirectory, "Launcher.dll");
		ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
		psi.ArgumentList.Add(dll);
		foreach (string a in args)
			psi.ArgumentList.Add(a);
		psi.Environment["UNITY_PERSISTENT_DATA_PATH"] = DataDir;
		psi.Environment["HOME"] = DataDir;
		foreach (var e in Env)
			psi.Environment[e.Key] = e.Value;
		using (Process p = Process.Start(psi))
		{
			p.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
			p.StandardInput.Close();
			// Read alongside, so a launcher that hangs fails the wait instead of blocking the read.
			var output = p.StandardOutput.ReadToEndAsync();
			bool stopped = p.WaitForExit(120000);
			if (!stopped)
				p.Kill(true);
			Assert.True(stopped, "the launcher did not stop");
			return output.Result;
		}
	}

	// The folder of the user's own worlds.
	public string WorldsDir => Path.Combine(DataDir, "RaceTheSunWorlds");

	// The width and height in a PNG file's header.
	public static (int, int) PngSize(string path)
	{
		byte[] b = File.ReadAllBytes(path);
		Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, b.Take(8).ToArray());
		return (BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20)));
	}

	// The "show" replies in order: each starts with the state line.
	public static string[] Shows(string output) => Regex.Split(output, "(?m)^state: ").Skip(1).ToArray();

	public void Dispose()
	{
		if (Directory.Exists(DataDir))
			Directory.Delete(DataDir, true);
	}
}
