// Int must stay first: keys registered without a type hold ints.
public enum SaveKeyType
{
	Int,
	Long,
	Float,
	String
}

// Merge rule between the local and the cloud value. Never (keep local) must stay first.
public enum SaveUpdateType
{
	Never,
	Lesser,
	Greater
}
