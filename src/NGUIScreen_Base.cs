using UnityEngine;

/// <summary>
/// Base of the NGUI screens and dialogs. An enabled screen goes on top of NGUIManager's screen
/// stack and takes the selection; OnScreenExit hides it and hands the selection back to the
/// screen below.
/// </summary>
public class NGUIScreen_Base : MonoBehaviour
{
	public virtual void OnEnable()
	{
		NGUIManager manager = NGUIManager.Instance();
		// The manager may not exist yet while the scene is being built.
		if (!manager) return;
		manager.PushScreen(this);
		NGUIManager.SetSelectedObject(GetDefaultSelectedButton());
	}

	public virtual void OnDisable()
	{
		NGUIManager manager = NGUIManager.Instance();
		if (manager) manager.RemoveScreen(this);
	}

	public virtual GameObject GetDefaultSelectedButton()
	{
		return null;
	}

	public virtual void EnableScreen()
	{
		gameObject.SetActive(true);
	}

	// Back / close.
	public virtual void OnScreenExit()
	{
		if (gameObject.activeSelf) gameObject.SetActive(false);
		NGUIManager.Instance().DoAutoSelect();
	}

	// Paging hooks for the MenuPageLeft / MenuPageRight keys.
	public virtual void BrowseLeft()
	{
	}

	public virtual void BrowseRight()
	{
	}

	protected GameState Game()
	{
		return GameState.Instance();
	}

	protected Player ThePlayer()
	{
		GameState game = Game();
		return game ? game.mPlayer : null;
	}
}
