/// <summary>
/// Button sets for NGUIScreen_GenericDialog; the delegates are the dialog callbacks.
/// </summary>
public enum DialogType
{
	OK,
	OK_CANCEL,
	YES_NO,
	YES_NO_CANCEL,
	YES_VIEW_CANCEL,
	CANCEL,
	NO_BUTTONS
}

public delegate void GenericDialogMessage();

public delegate void GenericRatingDialogMessage(float value);

// Returns "" to accept the input, or an error text for the dialog to show.
public delegate string StringDialogMessageValidate(string input);
