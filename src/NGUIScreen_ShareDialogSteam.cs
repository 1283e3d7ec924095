/*
 * Provides a Steam share dialog screen with a title, a texture, an input prompt and a tag list.
 * OnEnable wires the OK, cancel and workshop agreement buttons to their handlers. Clicking a tag
 * row toggles that tag in selectedTags. OK and cancel both hide the dialog and then invoke the
 * matching stored callback if it is set.
 */
using UnityEngine;
using System.Collections.Generic;


public class NGUIScreen_ShareDialogSteam : NGUIScreen_Base
{
	public UILabel title;
    public UITexture texture;
	public UILabel inputPrompt;
    public GameObject okButton;
    public GameObject cancelButton;
    public GameObject workshopAgreementButton;
	
	private GenericDialogMessage onOKMessage = null;
	private GenericDialogMessage onCancelMessage = null;
	
	public NGUI_ListPopulator tagList;
	
	public List<string> selectedTags = new List<string>(); 
	
	public void DoDialog(string title, string inputText, Texture2D texture, GenericDialogMessage onOK, GenericDialogMessage onCancel)
	{
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		// Uses plain assignment rather than +=, so each enable replaces the previous handler and
		// repeated enables never stack duplicate click calls.
		UIEventListener.Get(this.okButton).onClick = this.onClickOK;  
		UIEventListener.Get(this.cancelButton).onClick = this.onClickCancel;  
	    UIEventListener.Get(this.workshopAgreementButton).onClick = this.onClickViewWorkshopAgreement;
	}
	
	
	void OnTagClicked (GameObject obj)
	{
		string tag = obj.transform.FindChild("Name").GetComponent<UILabel>().text;
		
		UIToggle toggle = obj.GetComponent<UIToggle>();
		
		// Keeps the list and the toggle in step. A tag already present is removed and unchecked;
		// otherwise it is added and checked, so a tag appears at most once.
		if(selectedTags.Contains(tag))
		{
			selectedTags.Remove(tag);
			toggle.value = false;
		}
		else
		{
			selectedTags.Add(tag);
			toggle.value = true;
		}
	}
	
	private void onClickOK(GameObject obj)
	{        
		if (UnityEngine.Debug.isDebugBuild)
			Debug.Log ("dialog OK");
        // Hides the dialog before the callback runs, so the callback sees the dialog already
        // inactive.
        gameObject.SetActive(false);
		if (onOKMessage != null)
			onOKMessage();
	}
	
	private void onClickCancel(GameObject obj)
	{
		gameObject.SetActive(false);
		if (onCancelMessage != null)
			onCancelMessage();
	}


    private void onClickViewWorkshopAgreement(GameObject obj)
    {
    }
	
	public override GameObject GetDefaultSelectedButton()
	{
		return okButton;
	}
}
