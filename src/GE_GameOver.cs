/*
 * Forces the player's game over with a configurable message, or does nothing if the game state or
 * its player is missing, then yields one frame.
 */
using System.Collections;

[System.Serializable]
public class GE_GameOver : GameEventBase
{

    /// <summary>
    /// Passed unchanged to ForceGameOver; empty by default.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("message")]
    public string message = string.Empty;

    public GE_GameOver()
    {
    }

    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Game Over Event Parameters");
        GameEventEditor.DoGUIString("Game Over Message: ", ref message);
    }

    #region IGameEvent Members

    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        GameState game = GameState.Instance();
        if (game && game.mPlayer)
        {
            game.mPlayer.ForceGameOver(message);
        }
        yield return null;
    }

    #endregion
}
