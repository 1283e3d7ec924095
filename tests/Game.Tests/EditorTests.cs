using System.IO;
using Xunit;

public class EditorTests
{
	// Main menu → Level Editor → NEW "myworld" → the editor (its help dialog cancelled).
	public const string NewWorld = Play.SignedOut + "click modeList/2; frames 30; click buttonGrid/0; frames 10; "
		+ "input inputBox myworld; click okButton; frames 30; click cancelButton; frames 3; ";
	// Object type "Block" (a red cube, 20 units, epitaph "a block"), and a pattern with three of them
	// in a line across the ship's path, placed with the mouse on the ground grid (the third by dragging on).
	const string BlockPattern = "gui Objects; gui ADD; input Name: Block; gui Create; frames 3; "
		+ "input Scale: 20; input Scale:#2 20; input Scale:#3 20; input Epitaph name: a block; gui Material:; gui Red; frames 3; gui <- BACK; frames 2; "
		+ "gui Patterns; frames 2; mouse 640 360; mouse 640 420; drag 640 480; ";
	// Reopens myworld from the Worlds screen of a new start.
	const string Reopen = Play.SignedOut + Play.EditUserWorld;

	static string WorldFile(Play play) { return File.ReadAllText(Path.Combine(play.WorldsDir, "myworld.xml")); }

	[Fact]
	public void AWorldBuiltInTheEditorSavesAndLoadsBackEqual()
	{
		using (Play play = new Play())
		{
			// A lone "-" typed on the way to -1 stays in its field.
			string built = play.Run(NewWorld + BlockPattern + "input Max Region: (-1 infinite) -; frames 2; show; input Max Region: (-1 infinite) -1; "
				+ "gui Events; frames 2; gui Add; gui GE_3DText; gui GE_3DText; "
				+ "input Event ID:#2 hello; input Text: Hi there; frames 2; gui SAVE; gui BACK; click okButton; frames 10; show");
			Assert.Contains("Pattern Complexity: 3/100", built);
			Assert.Contains("Max Region: (-1 infinite) | [-] |", built);
			Assert.Contains("[screen_Worlds]", built);
			string saved = WorldFile(play);
			Assert.Contains("<id>Red</id>", saved);
			Assert.Contains("<x>20</x>", saved);
			Assert.Equal(3, saved.Split("<WorldObj>").Length - 1);
			Assert.Contains("xsi:type=\"GE_3DText\" eventID=\"hello\" text=\"Hi there\"", saved);
			// The editor's preview on leaving, at the size it asks for (800x600).
			Assert.Contains("Saving preview image: myworld", built);
			Assert.Equal((800, 600), Play.PngSize(Path.Combine(play.WorldsDir, "myworld.png")));

			string reopened = play.Run(Reopen + "gui Objects; gui Block; frames 2; show; gui <- BACK; gui Patterns; frames 2; show; "
				+ "gui Events; gui hello (GE_3DText); frames 2; show; gui SAVE");
			Assert.Contains("ID: | [Block] | Event: | [] | Test | Primitive: | Cube | Material:  | Red", reopened);
			Assert.Contains("Epitaph name: | [a block]", reopened);
			Assert.Contains("Scale: | [20] | [20] | [20]", reopened);
			Assert.Contains("Pattern Complexity: 3/100 | Min Region: | [0] | Max Region: (-1 infinite) | [-1]", reopened);
			Assert.Contains("Text: | [Hi there]", reopened);
			Assert.Equal(saved, WorldFile(play));
		}
	}

	[Fact]
	public void TestPlayFliesIntoThePatternAndReturnsToTheEditor()
	{
		using (Play play = new Play())
		{
			string output = play.Run(NewWorld + BlockPattern + "gui Test Pattern; frames 900; show; click HomeBtn; frames 30; show");
			Assert.Contains("Successfully loaded level in test mode", output);
			Assert.Contains("state: GS_GameOver", output);
			Assert.Contains("a block", output);
			string back = output.Substring(output.LastIndexOf("state:"));
			Assert.StartsWith("state: GS_EditMode", back);
			Assert.Contains("PATTERN: 1 / 1", back);
			Assert.Contains("Pattern Complexity: 3/100", back);
		}
	}

	[Fact]
	public void DeletingAPlacedObjectTypeLeavesBrokenObjectsThePatternEditorShowsAndRemoves()
	{
		using (Play play = new Play())
		{
			string output = play.Run(NewWorld + BlockPattern + "gui Objects; gui Block; gui DELETE OBJECT; frames 2; gui Patterns; frames 2; show; "
				+ "gui Select Type; mouse 640 420; gui Remove; mouse 640 360; frames 2; gui SAVE; gui BACK; click okButton; frames 10; show");
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("Pattern Complexity: 0/100", output);
			Assert.Contains("No Object definitions found!", output);
			Assert.Contains("[screen_Worlds]", output);
			string saved = WorldFile(play);
			Assert.Equal(2, saved.Split("<classIdx>-1</classIdx>").Length - 1);
			Assert.DoesNotContain("<SpawnObjectInfo>", saved);
		}
	}
}
