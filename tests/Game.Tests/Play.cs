using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Runs the launcher as a player would: a fresh process on a data folder of the test's own, fed
/// typed commands, and returns all it printed.
/// </summary>
public class Play : IDisposable
{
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
			string output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(120000), "the launcher did not stop");
			return output;
		}
	}

	public void Dispose()
	{
		if (Directory.Exists(DataDir))
			Directory.Delete(DataDir, true);
	}
}
