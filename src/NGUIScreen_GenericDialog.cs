/*
 * A reusable modal dialog shows a title, either a message or a text input, and up to three
 * buttons: OK/YES, Cancel, and No/View Terms. DoDialog picks the visible buttons from the
 * DialogType, relabels them, links their key navigation and stores the callbacks.
 * DoDialogWithInput builds on DoDialog, swapping the message for an input box and setting a
 * validating OK callback. Each click hides the dialog before running its stored callback, except
 * input-mode OK, which hides only when validation returns an empty string.
 */
using UnityEngine;

public class NGUIScreen_GenericDialog : NGUIScreen_Base
{
    //
    //  Our Label References
    //
    public UILabel  title;
    public UILabel  msg;
    public UIInput inputBox;
    public UILabel inputPrompt;

    public GameObject okButton;
    public GameObject cancelButton;
    public GameObject noButton;
    public UIGrid buttonGrid;

    //
    //  Store Data
    StringDialogMessageValidate onOKInputMessage;
    GenericDialogMessage onOKMessage;
    GenericDialogMessage onCancelMessage;
    GenericDialogMessage onNoMessage;
    GameObject previousSelection;

    public void DoDialog(string title, string message, DialogType type, GenericDialogMessage onOK, GenericDialogMessage onCancel, GenericDialogMessage onNo)
    {
        Debug.Log("dialog title: " + title + " message: " + message);
        // Hiding first means the later SetActive(true) always runs OnEnable again, which
        // re-attaches the click listeners even when the dialog was already open.
        if (this.gameObject.activeInHierarchy)
        {
            this.gameObject.SetActive(false);
        }
        this.title.text = title;
        msg.text = message;

        // For example, OK_CANCEL shows OK and Cancel, YES_NO shows OK and No, CANCEL shows only
        // Cancel, and NO_BUTTONS shows none.
        bool okButtonState     = type != DialogType.NO_BUTTONS && type != DialogType.CANCEL;
        bool cancelButtonState = type == DialogType.OK_CANCEL || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL || type == DialogType.CANCEL;
        bool noButtonState     = type == DialogType.YES_NO || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL;

        okButton    .SetActive(okButtonState);
        cancelButton.SetActive(cancelButtonState);
        noButton    .SetActive(noButtonState);

        this.gameObject.SetActive(true);

        // In these modes the OK button acts as YES, and navigation chains left to right as YES,
        // No, Cancel.
        if (type == DialogType.YES_NO || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL)
        {
			okButton.GetComponentInChildren<UILabel>().text = "YES";

			okButton.GetComponent<UIKeyNavigation>().onRight = noButton;
			noButton.GetComponent<UIKeyNavigation>().onLeft = okButton;

			noButton.GetComponent<UIKeyNavigation>().onRight = cancelButton;
			cancelButton.GetComponent<UIKeyNavigation>().onLeft = noButton;
        }
        else
        {
            if (okButton.activeSelf)
            {
			    okButton.GetComponentInChildren<UILabel>().text = "OK";
			    okButton.GetComponent<UIKeyNavigation>().onRight = cancelButton;
            }

            if (cancelButton.activeSelf)
            {
                cancelButton.GetComponent<UIKeyNavigation>().onLeft = okButton;
            }
        }

        if (noButton.activeSelf)
        {
            if (type == DialogType.YES_VIEW_CANCEL)
            {
                noButton.GetComponentInChildren<UILabel>().text = "VIEW TERMS";
            }
            else
            {
                noButton.GetComponentInChildren<UILabel>().text = "NO";
            }
        }

        inputBox.gameObject.SetActive(false);
        inputPrompt.gameObject.SetActive(false);
        msg.gameObject.SetActive(true);

        // Clearing the validator keeps a plain dialog shown after an input dialog from sending OK
        // through the old validation path.
        this.onOKInputMessage   = null;
        this.onOKMessage        = onOK;
        this.onCancelMessage    = onCancel;
        this.onNoMessage        = onNo;

        // The grid is re-laid out because hiding buttons changes which children it has to space.
        buttonGrid.Reposition();
    }

    public void DoDialogWithInput(string title, string message, bool showOK, bool showCancel, StringDialogMessageValidate onOK, GenericDialogMessage onCancel )
    {
        // The two flags map onto a DialogType, so showOK true with showCancel false gives OK. onOK
        // is passed to DoDialog as null because the validator is stored after it returns.
        DialogType type = showOK ? (showCancel ? DialogType.OK_CANCEL : DialogType.OK) : (showCancel ? DialogType.CANCEL : DialogType.NO_BUTTONS);
        DoDialog(title, message, type, null, onCancel, null);

        inputBox.gameObject.SetActive(true);
        inputPrompt.gameObject.SetActive(true);
        msg.gameObject.SetActive(false);
        // The prompt label gets the message, and onClickOK later overwrites it with any validation
        // error.
        inputPrompt.text        = message;
        this.onOKInputMessage   = onOK;
    }

    //
    //  NGUI Overrides
    //

    public override void OnEnable()
    {
        base.OnEnable();

        // Assigning onClick, rather than adding to it, replaces the earlier handler, so repeated
        // enables do not stack duplicate calls.
        UIEventListener.Get(okButton).onClick = new UIEventListener.VoidDelegate(onClickOK);
        UIEventListener.Get(cancelButton).onClick = new UIEventListener.VoidDelegate(onClickCancel);
        UIEventListener.Get(noButton).onClick = new UIEventListener.VoidDelegate(onClickNo);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        OnScreenExit();
    }

    //
    // Event Handling
    //

    void onClickOK(GameObject obj)
    {
        if (onOKInputMessage != null)
        {
            StringDialogMessageValidate previousMessage = onOKInputMessage;
            // The validator may open another dialog on this same screen. Saving it first lets the
            // check below tell whether that happened.
            string error = onOKInputMessage(inputBox.value);

            // since the message was invoked above, check that it's still the same one,
            // so that the user didn't click on yet another dialog in the mean time
            if (onOKInputMessage == previousMessage)
            {
                // Only an exact empty string counts as valid. Any other returned text stays on
                // screen as the prompt.
                if (error == string.Empty)
                {
                    this.gameObject.SetActive(false);
                }
                else
                {
                    // some text didn't validate, display the error to the user
                    inputPrompt.text = error;
                }
            }
        }
        else
        {
            // Hiding before the callback means a callback that opens a new dialog here
            // re-activates the screen and is not closed right afterward.
            this.gameObject.SetActive(false);
            if (onOKMessage != null)
            {
                onOKMessage();
            }
        }
    }

    void onClickCancel(GameObject obj)
    {
        this.gameObject.SetActive(false);

        if (onCancelMessage != null)
        {
            onCancelMessage();
        }
    }

    void onClickNo(GameObject obj)
    {
        this.gameObject.SetActive(false);

        if (onNoMessage != null)
        {
            onNoMessage();
        }
    }

    //
    // INavigation Response
    //
    public override GameObject GetDefaultSelectedButton()
    {
        // OK is preferred over Cancel. A NO_BUTTONS dialog falls through to null.
        if (okButton.activeSelf)
        {
            return okButton;
        }

        if (cancelButton.activeSelf)
        {
            return cancelButton;
        }

        return null;
    }

}
