using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The host's part: builds the scene, then runs frames of 1/60 s from typed commands, one a line:
/// frames N, key K[+K2] [N], click NAME, gui TEXT, input NAME TEXT, mouse X Y, drag X Y, show, find NAME, quit.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Engine.RunMainThread(delegate
		{
			Launcher launcher = new Launcher();
			string line;
			while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
			{
				string reply = launcher.Run(line);
				if (reply.Length > 0)
					Console.WriteLine(reply);
			}
		});
		return 0;
	}
}

/// <summary>Runs the commands against one built scene. Tests drive the game through it too.</summary>
public class Launcher
{
	public Launcher()
	{
		SceneBuilder.Build();
	}

	public string Run(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
			return "";
		string arg = parts.Length > 1 ? parts[1] : "";
		switch (parts[0])
		{
			case "frames":
				Frames(int.Parse(arg));
				return "";
			case "key":
			{
				string[] k = arg.Split(' ');
				KeyCode[] codes = k[0].Split('+').Select(c => (KeyCode)Enum.Parse(typeof(KeyCode), c, true)).ToArray();
				foreach (KeyCode code in codes)
					Input.SetKey(code, true);
				Frames(k.Length > 1 ? int.Parse(k[1]) : 1);
				foreach (KeyCode code in codes)
					Input.SetKey(code, false);
				Frames(1);
				return "";
			}
			case "click":
			{
				GameObject go = FindActive(arg);
				if (go == null)
					return "no active object named " + arg;
				UICamera.Click(go);
				Frames(1);
				return "";
			}
			case "gui":
				GUI.Press(arg);
				Frames(1);
				return GUI.LastPressConsumed ? "" : "no IMGUI button labelled " + arg;
			case "input":
			{
				string[] a = arg.Split(new[] { ' ' }, 2);
				string text = a.Length > 1 ? a[1] : "";
				GameObject go = FindActive(a[0]);
				UIInput field = go != null ? go.GetComponent<UIInput>() : null;
				UIProgressBar bar = go != null ? go.GetComponent<UIProgressBar>() : null;
				if (field != null)
					field.value = text;
				else if (bar != null)
					bar.value = Number(text);
				else
					GUI.Type(a[0], text);
				Frames(1);
				return "";
			}
			case "mouse":
			{
				// Moves the pointer to screen pixel (X, Y), origin bottom-left, then clicks the left button.
				string[] m = arg.Split(' ');
				Input.mousePosition = new Vector3(Number(m[0]), Number(m[1]), 0);
				Frames(1);
				Input.SetMouseButton(0, true);
				Frames(1);
				Input.SetMouseButton(0, false);
				Frames(1);
				return "";
			}
			case "drag":
			{
				// Holds the left button down at the pointer, moves it to screen pixel (X, Y), then lets go.
				string[] m = arg.Split(' ');
				Input.SetMouseButton(0, true);
				Frames(1);
				Input.mousePosition = new Vector3(Number(m[0]), Number(m[1]), 0);
				Frames(1);
				Input.SetMouseButton(0, false);
				Frames(1);
				return "";
			}
			case "show":
				return Show();
			case "find":
			{
				// Every object whose name starts with NAME: its name, position and whether it is active.
				string found = string.Join("\n", Engine.AllObjects.Where(g => g.name.StartsWith(arg)).Select(g => "found " + g.name + " "
					+ g.transform.position.ToString("0.0") + (g.activeInHierarchy ? " active" : " inactive")));
				return found.Length > 0 ? found : "no object named " + arg;
			}
			case "quit":
				Application.Quit();
				return "";
			default:
				return "unknown command: " + parts[0];
		}
	}

	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	public void Frames(int n)
	{
		for (int i = 0; i < n && !Engine.QuitRequested; i++)
			Engine.Frame();
	}

	/// <summary>The active object named NAME, or at the end of the path "parent/.../NAME".</summary>
	public static GameObject FindActive(string path)
	{
		string[] names = path.Split('/');
		return Engine.AllObjects.FirstOrDefault(g => g != null && g.activeInHierarchy && EndsWithPath(g.transform, names));
	}

	static bool EndsWithPath(Transform t, string[] names)
	{
		for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
			if (t == null || t.name != names[i])
				return false;
		return true;
	}

	/// <summary>The game state, then screen by screen the text of every active UILabel.</summary>
	public string Show()
	{
		StringBuilder sb = new StringBuilder();
		GameState gs = GameState.Instance();
		sb.Append("state: ").Append(gs != null ? gs.mCurrentState.ToString() : "none");
		if (gs != null && gs.roundStats != null && gs.mCurrentState != CurrentGameState.GS_LaunchScreen)
			sb.Append(" score: ").Append(gs.roundStats.score);
		if (gs != null && gs.spawnManager != null)
			sb.Append(" region: ").Append(gs.spawnManager.CurrentStage() + 1);
		if (gs != null && gs.mPlayer != null)
		{
			Vector3 p = gs.mPlayer.transform.position;
			sb.Append(" x: ").Append(p.x.ToString("0.0")).Append(" y: ").Append(p.y.ToString("0.0")).Append(" z: ").Append(p.z.ToString("0.0"));
			sb.Append(" jumps: ").Append(gs.mPlayer.NumJumpPowerups).Append(" shields: ").Append(gs.mPlayer.NumShieldPowerups);
		}
		if (gs != null && gs.mStats != null)
			sb.Append(" level: ").Append(gs.mStats.Level);
		sb.AppendLine();
		GameObject ngui = GameObject.Find("NGUICamera");
		if (ngui != null)
		{
			foreach (Transform screen in ngui.transform)
			{
				if (!screen.gameObject.activeInHierarchy)
					continue;
				List<string> texts = screen.GetComponentsInChildren<UILabel>()
					.Where(l => l.enabled && !string.IsNullOrEmpty(l.text)).Select(l => l.text).ToList();
				// Sliders as "name value", check boxes as "name on|off".
				texts.AddRange(screen.GetComponentsInChildren<UIProgressBar>().Select(b => b.name + " " + b.value.ToString("0.00", CultureInfo.InvariantCulture)));
				texts.AddRange(screen.GetComponentsInChildren<UIToggle>().Select(t => t.name + (t.value ? " on" : " off")));
				if (texts.Count > 0)
					sb.Append("[").Append(screen.name).Append("] ").AppendLine(string.Join(" | ", texts));
			}
		}
		if (GUI.LastFrameLabels.Count > 0)
			sb.Append("[IMGUI] ").AppendLine(string.Join(" | ", GUI.LastFrameLabels));
		return sb.ToString().TrimEnd();
	}
}
