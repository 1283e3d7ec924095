/*
 * Moves this object's camera around the player for a screenshot view, then puts it back. Init
 * stores the camera's local pose, aims it at the player and hides the HUD and objectives screen,
 * and Close restores both. Zoom and the two rotation methods scale their input by the real frame
 * time that Update measures, and the rotations need the focus that Init sets.
 */
using UnityEngine;

public class InGameScreenshot : MonoBehaviour {
	
	private Transform CamObj;
	private Transform focus;
	private Vector3 camPos;
	private Quaternion camRot;

	// Misc variables
	private float prevTime, deltaTime;
	
	private void Awake()
	{
		CamObj = transform;
		prevTime = Time.realtimeSinceStartup;
	}

	// Update variables
	private void Update()
	{
		// This uses the unscaled clock, so a Zoom(2) call over a 0.5 s frame moves the camera 1
		// unit.
		deltaTime = Time.realtimeSinceStartup - prevTime;
		prevTime = Time.realtimeSinceStartup;
		
		if (GameState.Instance().mCurrentState==CurrentGameState.GS_Playing
		  && GameState.Instance().Paused())
		{
		}
	}

	public void Zoom(float dist)
	{
		CamObj.position +=  CamObj.forward*dist*deltaTime;
	}

	public void HorizontalRotation(float angle)
	{
		CamObj.RotateAround(focus.position,Vector3.up,angle *deltaTime);
	}
	public void VerticalRotation(float angle)
	{
		CamObj.RotateAround(focus.position,CamObj.right,angle *deltaTime);
	}
	
	public void Init()
	{
		camPos = CamObj.localPosition;
		camRot = CamObj.localRotation;
		
		focus = GameState.Instance().mPlayer.transform;
		
		CamObj.LookAt(focus.position);
		NGUIManager.Instance().gameHUD.gameObject.SetActive(false);
		NGUIManager.Instance().screen_Objectives.gameObject.SetActive(false);	
	}
	
	public void Close()
	{
		CamObj.localPosition = camPos;
		CamObj.localRotation = camRot;
		NGUIManager.Instance().gameHUD.gameObject.SetActive(true);
		NGUIManager.Instance().screen_Objectives.gameObject.SetActive(true);	
	}
}
