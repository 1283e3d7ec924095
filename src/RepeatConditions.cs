// When a GameEventGroup repeats. UntilDestroy must stay first (0): it is the field's XML default.
public enum RepeatConditions
{
	UntilDestroy,
	Count,
	FixedTime,
	PlayerDistance_X_LessThan,
	PlayerTimeToPass_LessThan
}
