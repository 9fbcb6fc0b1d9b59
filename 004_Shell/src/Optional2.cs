/// <summary>
/// Default value is stored when empty, so call HasNoValue before GetValue; all empty results share
/// one instance.
/// </summary>
public sealed class Optional2<T>
{
	private readonly T value;
	private readonly bool hasNoValue;

	public Optional2(T item)
	{
		hasNoValue = false;
		value = item;
	}

	private Optional2(bool isNone)
	{
		hasNoValue = true;
		value = default(T)!;
	}

	private static readonly Optional2<T> none = new Optional2<T>(true);

	public T GetValue()
	{
		return value;
	}

	public bool HasNoValue()
	{
		return hasNoValue;
	}

	public static Optional2<T> GetNone()
	{
		return none;
	}

	public static Optional2<T> Some(T item)
	{
		return new Optional2<T>(item);
	}
}
