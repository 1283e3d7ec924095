using System.IO;
using Xunit;

public class WorldsTests
{
	// A new "myworld" saved on leaving the editor: the Level Editor's Worlds screen with it selected, its
	// buttons Edit, Share, Duplicate, Delete.
	const string MyWorldSelected = EditorTests.NewWorld + "gui BACK; click okButton; frames 10; ";

	[Fact]
	public void DuplicateRefusesAnExistingNameThenCopiesTheWorldWithAPreview()
	{
		using (Play play = new Play())
		{
			string[] shows = Play.Shows(play.Run(MyWorldSelected + "click buttonGrid/2; frames 3; input inputBox myworld; click okButton; frames 3; show; "
				+ "input inputBox copy; click okButton; frames 5; show"));
			Assert.Contains("[genericDialog] DUPLICATE WORLD | myworld | A world with that file name already exists. | OK | Cancel", shows[0]);
			Assert.DoesNotContain("[genericDialog]", shows[1]);
			Assert.Contains("| myworld | Filename: \ncopy\n", shows[1]);
			Assert.Equal(File.ReadAllText(Path.Combine(play.WorldsDir, "myworld.xml")), File.ReadAllText(Path.Combine(play.WorldsDir, "copy.xml")));
			Assert.Equal((800, 600), Play.PngSize(Path.Combine(play.WorldsDir, "copy.png")));

			// Next start: deleting myworld, not the last, moves the copy's preview up into its place, centred.
			string deleted = play.Run(Play.SignedOut + "click modeList/2; frames 30; click nextWorldBtn; frames 60; click buttonGrid/3; frames 3; click okButton; frames 5; show; find 1");
			Assert.Contains("Filename: \ncopy\n", deleted);
			Assert.Contains("found 1 (0.0, 0.0, 0.0) active", deleted);
		}
	}

	[Fact]
	public void DeleteAsksFirstCancelKeepsTheWorldAndOkRemovesIt()
	{
		using (Play play = new Play())
		{
			string[] shows = Play.Shows(play.Run(MyWorldSelected + "click buttonGrid/3; frames 3; show; click cancelButton; frames 3; show; "
				+ "click buttonGrid/3; frames 3; click okButton; frames 5; show"));
			Assert.Contains("[genericDialog] Delete World | Delete the world \"myworld\"? This cannot be undone. | OK | Cancel", shows[0]);
			Assert.DoesNotContain("[genericDialog]", shows[1]);
			Assert.Contains("Filename: \nmyworld\n", shows[1]);
			Assert.DoesNotContain("myworld", shows[2]);
			Assert.False(File.Exists(Path.Combine(play.WorldsDir, "myworld.xml")));
		}
	}

	[Fact]
	public void AWorldSharedByOneUserIsListedRatedAndPlayedByAnother()
	{
		using (Play play = new Play())
		{
			// Level Editor → NEW: an empty name is refused with the message, "myworld" is created and opened.
			string create = play.Run(Play.SignIn + "click modeList/2; frames 30; click buttonGrid/0; frames 5; click okButton; frames 5; show; "
				+ "input inputBox myworld; click okButton; frames 30; show");
			Assert.Contains("[genericDialog] Create World | Please enter a file name. | OK | Cancel", create);
			Assert.Contains("state: GS_EditMode", create);

			// Next start: alice shares it, signs out and bob signs in, browses, rates it 4.
			string share = play.Run("frames 300; click modeList/2; frames 30; click nextWorldBtn; frames 10; click buttonGrid/1; frames 5; "
				+ "click okButton; frames 60; click worldsBackBtn; frames 5; " + Play.SwitchToBob + "click modeList/3; frames 60; show; click buttonGrid/1; frames 5; input slider 0.75; "
				+ "click ratingOkButton; frames 10");
			Assert.Contains("World submitted successfully.", share);
			Assert.Contains("[screen_Worlds] myworld | alice | created by | Play | Rate | Back", share);
			Assert.Contains("SubmitUserRating Success: 4", share);

			// Next start, as bob: the list shows the rating; Play starts a round in the world.
			string play2 = play.Run("frames 300; click modeList/3; frames 60; show; click buttonGrid/0; frames 120; show");
			Assert.Contains("Signed in as bob", play2);
			Assert.Contains("[screen_Worlds] myworld | alice | Rating: 4.00", play2);
			Assert.Contains("state: GS_Playing", play2);
		}
	}
}
