/*
 * Declares the fields of a share dialog screen. A ShareDialogState enum names the submit, send and
 * share stages, and there are labels, buttons and flags for returning to sender and for a first
 * run.
 */
using UnityEngine;
using System;

public class NGUIScreen_Share : NGUIScreen_Base
{
	public enum ShareDialogState
	{
		SubmittingRun,
		SubmitSucceeded,
		SendingEmail,
		SendingInvite,
		SubmitFailed,
		ShareFailed,
		ShareSucceeded
	}
	
	/// <summary>
	/// Holds the dialog's current stage. It defaults to SubmittingRun because that is the enum's
	/// first member, value 0.
	/// </summary>
	private ShareDialogState state;
	
	public GameObject sendEmailButton;
	public UILabel msgLabel;
	public UILabel title;
	public GameObject backButton;
	public GameObject cancelButton;
	public GameObject returnToSenderButton;
	public GameObject retryButton;
	public GameObject gotoSharePageButton;
	public GameObject shareButtonParent;
	public GameObject runInfoParent;
	
	[NonSerialized]
    private bool returningToSender = false;
	private bool isFirstRun = false;
	
	private string initialMessage;
}
