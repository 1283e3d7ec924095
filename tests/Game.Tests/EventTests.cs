using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A hand-written user world played from the Level Editor list (Edit → TEST → Go!). Its Tower spawnable
// fires the group "Tower": wait 1 s, rise 30 in 1 s, spawn a Flag 20 above it (named Flag + context),
// fire a path that doesn't exist, wait 1 s, destroy the Flag by name. "GameStart" ends the round after 5 s,
// then runs a repeating group without children for 1 s. "A" holds B, C, D and E, each in the one before.
public class EventTests
{
	const string World = @"<?xml version=""1.0"" encoding=""utf-8""?>
<WorldSaveData xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""><worldDef><worldName>events</worldName>
<ObjectDefinitions>
<SpawnObjectInfo><id>Tower</id><primitiveID>Cube</primitiveID><GameEventName>Tower</GameEventName>
<offset><x>0</x><y>5</y><z>0</z></offset><scale><x>10</x><y>10</y><z>10</z></scale></SpawnObjectInfo>
<SpawnObjectInfo><id>Flag</id><primitiveID>Cube</primitiveID><noCollision>true</noCollision></SpawnObjectInfo>
</ObjectDefinitions>
<patterns><mPatterns><ChunkSpawnPattern><spawnObjects><WorldObj><gridIdx>2048</gridIdx><classIdx>0</classIdx></WorldObj></spawnObjects></ChunkSpawnPattern></mPatterns></patterns>
<gameEvents><rootGroup eventID=""Root""><events>
<GameEventBase xsi:type=""GameEventGroup"" eventID=""Tower""><events>
<GameEventBase xsi:type=""GE_Delay"" delayTime=""1"" delayType=""Seconds"" />
<GameEventBase xsi:type=""GE_MoveObject""><moveParms Interpolate_Time=""1""><offset><x>0</x><y>30</y><z>0</z></offset></moveParms></GameEventBase>
<GameEventBase xsi:type=""GE_Spawn"" spawnedObjectName=""Flag""><offset><x>0</x><y>20</y><z>0</z></offset><spawnObjRef objectID=""Flag"" /></GameEventBase>
<GameEventBase xsi:type=""GE_ExecuteEvent"" eventPath=""Tower.NoSuchEvent"" />
<GameEventBase xsi:type=""GE_Delay"" delayTime=""1"" delayType=""Seconds"" />
<GameEventBase xsi:type=""GE_Destroy""><objectToDelete type=""NamedObject"" optionalObjectName=""Flag"" /></GameEventBase>
</events></GameEventBase>
<GameEventBase xsi:type=""GameEventGroup"" eventID=""GameStart""><events>
<GameEventBase xsi:type=""GE_Delay"" delayTime=""5"" delayType=""Seconds"" />
<GameEventBase xsi:type=""GE_GameOver"" message=""Swallowed by the dark"" />
<GameEventBase xsi:type=""GameEventGroup"" eventID=""Idle"" repeat=""true"" repeat_condition=""FixedTime"" repeat_value=""1"" />
</events></GameEventBase>
<GameEventBase xsi:type=""GameEventGroup"" eventID=""A""><events><GameEventBase xsi:type=""GameEventGroup"" eventID=""B""><events><GameEventBase xsi:type=""GameEventGroup"" eventID=""C""><events>
<GameEventBase xsi:type=""GameEventGroup"" eventID=""D""><events><GameEventBase xsi:type=""GameEventGroup"" eventID=""E"" /></events></GameEventBase>
</events></GameEventBase></events></GameEventBase></events></GameEventBase>
</events></rootGroup></gameEvents></worldDef></WorldSaveData>";

	const string PlayWorld = Play.SignedOut + Play.EditUserWorld + "click cancelButton; frames 3; gui TEST; frames 2; gui Go!; ";

	static string Run(Play play, string commands, string world = World)
	{
		Directory.CreateDirectory(play.WorldsDir);
		File.WriteAllText(Path.Combine(play.WorldsDir, "events.xml"), world);
		return play.Run(PlayWorld + commands);
	}

	// Per round of "find Tower(Clone); find Flag1": the first tower's y, and Flag1's "y active|inactive" (null: none yet).
	static (float tower, string flag)[] Rounds(string output)
	{
		return Regex.Matches(output, @"found Tower\(Clone\) \(\S+, (\S+),.*\n(?:found Tower.*\n)*(?:found Flag1 \(\S+, (\S+), \S+\) (\w+)|no object named Flag1)")
			.Select(m => (float.Parse(m.Groups[1].Value), m.Groups[2].Success ? m.Groups[2].Value + " " + m.Groups[3].Value : null)).ToArray();
	}

	[Fact]
	public void ASpawnablesGroupDelaysMovesSpawnsAndDestroysFrameByFrame()
	{
		using (Play play = new Play())
		{
			const string Find = "find Tower(Clone); find Flag1; ";
			string output = Run(play, "frames 30; " + Find + "frames 60; " + Find + "frames 60; " + Find + "frames 60; " + Find);
			Assert.Contains("Warning: Couldn't find game event: Tower.NoSuchEvent", output);	// logged; the group goes on
			Assert.DoesNotContain("Exception", output);
			var r = Rounds(output);
			Assert.Equal(4, r.Length);
			Assert.Equal((5f, null), r[0]);				// waiting
			Assert.InRange(r[1].tower, 6f, 34f);		// rising
			Assert.Null(r[1].flag);
			Assert.Equal((35f, "55.0 active"), r[2]);	// risen; the flag stands 20 above it
			Assert.Equal("-5000.0 inactive", r[3].flag);	// destroyed: back in its pool
		}
	}

	[Fact]
	public void APooledCopyWithALongMoveStandsInItsNewRow()
	{
		using (Play play = new Play())
		{
			// The rise takes 60 s and the round goes on: the first row (x 2407.5) is recycled and its copies placed in a new row.
			string output = Run(play, "frames 900; find Tower(Clone)", World.Replace("Interpolate_Time=\"1\"", "Interpolate_Time=\"60\"").Replace("delayTime=\"5\"", "delayTime=\"60\""));
			Assert.DoesNotContain("found Tower(Clone) (2407.5,", output);
			Assert.Contains("found Tower(Clone) (6247.5, 5.5,", output);	// its new rise has just begun
		}
	}

	[Fact]
	public void GameOverEventEndsTheRoundWithItsMessage()
	{
		using (Play play = new Play())
		{
			// Back in the editor, the Events tab opens the groups down to E: six in the path with the root.
			string output = Run(play, "frames 240; show; frames 120; show; frames 60; click HomeBtn; frames 30; "
				+ "gui Events; gui A(1); gui B(1); gui C(1); gui D(1); gui E(0); frames 2; show");
			string[] states = Regex.Matches(output, @"state: (\w+)").Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(new[] { "GS_Playing", "GS_GameOver", "GS_EditMode" }, states);
			Assert.Contains("| Swallowed by the dark", output);
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("Event ID: | [E] |", output);
		}
	}
}
