using UnityEngine;
using System;

/// <summary>
/// Sign-in dialog. OK hands the entered name and password to the platform with a success and a
/// fail callback: success closes the dialog, fail shows the message and lets the player retry.
/// </summary>
public class NGUIScreen_Login : NGUIScreen_Base
{
	public UIInput usernameInput;
	public UIInput passwordInput;
	public GameObject okButton;
	public GameObject cancelButton;
	public UILabel errorLabel;

	Action<string, string, Action, Action<string>> onLogin;
	Action onCancel;

	public void DoLoginDialog(string username, string password, Action<string, string, Action, Action<string>> onLogin, Action onCancel)
	{
		this.onLogin = onLogin;
		this.onCancel = onCancel;
		gameObject.SetActive(true);
		usernameInput.value = username ?? string.Empty;
		passwordInput.value = password ?? string.Empty;
		errorLabel.text = string.Empty;
		NGUIManager.SetSelectedObject(GetDefaultSelectedButton());
	}

	public static void SetLoginDialogMsg(string msg)
	{
		NGUIManager.Instance().loginScreen.errorLabel.text = msg;
	}

	public override void OnEnable()
	{
		base.OnEnable();
		UIEventListener.Get(okButton).onClick = OnClickOK;
		UIEventListener.Get(cancelButton).onClick = OnClickCancel;
	}

	void OnClickOK(GameObject obj)
	{
		errorLabel.text = string.Empty;
		onLogin(usernameInput.value, passwordInput.value, OnScreenExit, SetLoginDialogMsg);
	}

	void OnClickCancel(GameObject obj)
	{
		OnScreenExit();
		onCancel();
	}

	public override GameObject GetDefaultSelectedButton()
	{
		return string.IsNullOrEmpty(usernameInput.value) ? usernameInput.gameObject : passwordInput.gameObject;
	}
}
