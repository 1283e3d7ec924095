/*
 * Each GUI pass tints the whole screen with the sun pivot's current color; once that color's alpha
 * hits zero, the object deactivates itself and stops drawing.
 */
using UnityEngine;

public class ScreenFadeManager : MonoBehaviour 
{
	void OnGUI()
	{
		Color screenColor = GameState.Instance().sunPivot.GetCurrentScreenColor( GameState.Instance().sunPivot.defaultScreenFadeColor );
		
		if( screenColor.a != 0.0f )
		{
			Texture white = RaceTheSunHUD.Instance().mFadeWhite;
			
			Color oldGUIcolor = GUI.color;
			GUI.color = screenColor;
			GUI.DrawTexture( new Rect(0,0,Screen.width,Screen.height), white );
			GUI.color = oldGUIcolor;
		}
		else
		{
			gameObject.SetActive( false );
		}
	}
}
