/// <summary>
/// A plain pair.
/// </summary>
public class jm<T1, T2>
{
	public T1 first;
	public T2 second;

	public jm(T1 first, T2 second)
	{
		this.first = first;
		this.second = second;
	}
}
