/*
 * Shows a modal slider dialog that maps the slider's 0..1 position onto a range the caller gives
 * and passes the chosen value to an OK callback. DoDialog sets the range, start value and
 * callbacks, and OnSliderChange turns each slider move into a value in that range. The OK and
 * cancel buttons hide the dialog, call their callback if one was given, and exit the screen.
 */
using UnityEngine;

public class NGUIScreen_RatingDialog : NGUIScreen_Base
{
	public UISlider				slider;
	public UILabel				ratingLabel;
	public UILabel				title;
	public GameObject			okButton;
	public GameObject			cancelButton;
	public GameObject			downVoteButton;
	public GameObject			upVoteButton;

	float minValue = 0;
	float maxValue = 0;
	float currentValue;

	GenericRatingDialogMessage okClicked;
	GenericDialogMessage cancelClicked;

	public void DoDialog(string title, float startValue, float minValue, float maxValue, int steps = 0, GenericRatingDialogMessage onOK = null, GenericDialogMessage onCancel = null)
	{
		gameObject.SetActive(true);

		// hide up and down
		downVoteButton.SetActive(false);
		upVoteButton.SetActive(false);

		// update labels/slider components
		this.title.text = title;

		// Normalizes the start value into 0..1; a range of 1 to 5 with a start of 3 puts the
		// slider at 0.5.
		slider.value = (startValue-minValue)/(maxValue-minValue);
		slider.numberOfSteps = steps;

		// Set after the slider, so the value and the label hold startValue exactly.
		currentValue = startValue;

		ratingLabel.text = "" + startValue;

		okClicked = onOK;
		cancelClicked = onCancel;

		this.minValue = minValue;
		this.maxValue = maxValue;
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Assigning the handlers on each enable replaces earlier ones rather than stacking them.
		UIEventListener.Get(okButton).onClick = onClickOK;
		UIEventListener.Get(cancelButton).onClick = onClickCancel;
	}

	void onClickOK(GameObject obj)
	{
		gameObject.SetActive(false);

		// Receives the last value from OnSliderChange, or startValue if the slider never moved.
		if (okClicked != null)
		{
			okClicked(currentValue);
		}

		OnScreenExit();
	}

	public void OnSliderChange()
	{
		float val = UIProgressBar.current.value;

		// Maps the slider back onto the range; with 1 to 5, a slider at 0.75 gives 4.
		float interpValue = Mathf.Lerp(minValue, maxValue, val);

		ratingLabel.text = "" + interpValue;

		currentValue = interpValue;
	}

	void onClickCancel(GameObject obj)
	{
		gameObject.SetActive(false);
		
		if (cancelClicked != null)
		{
			cancelClicked();
		}

		OnScreenExit();
	}

	public override GameObject GetDefaultSelectedButton()
	{
		return okButton;
	}

}
