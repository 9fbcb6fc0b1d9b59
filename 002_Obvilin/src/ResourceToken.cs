using System;
using System.Collections.Immutable;
internal struct ResourceToken
{
	/// <summary>
	/// Unlike tag, index can change after construction, which changes equality and the hash code.
	/// </summary>
	private Int32 index;

    private readonly byte tag;
    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceToken"/> struct.
    /// </summary>
    /// <param name="value">The Int32 identifier.</param>
    /// <param name="tagValue">The Byte tag.</param>
    public ResourceToken(Int32 value, byte tagValue)
		: this()
	{
		// SetIndex is an instance method, so every field must be assigned before it runs; the
		// this() call above zeroes both fields, which lets it run before tag is set.
		SetIndex(value);
        tag = tagValue;
	}

	/// <summary>
	/// Gets the value of the Int32 identifier.
	/// </summary>
	public Int32 GetIndex()
	{
		return index;
	}

	/// <summary>
    /// Sets the value of the Int32 identifier.
	/// </summary>
	/// <param name="value">Specifies the value to set.</param>
	public void SetIndex(Int32 value)
	{
		index = value;
	}

    /// <summary>
    /// Gets the value of the Byte tag.
    /// </summary>
    public byte GetTag()
    {
        return tag;
    }

	/// <summary>
    /// Compares this instance with another object by the value of the Int32 identifier.
	/// </summary>
    /// <param name="other">The object to compare.</param>
	public override Boolean Equals(Object other)
	{
		// Null or any other boxed type gives false.
		if (other is ResourceToken)
		{
		    ResourceToken token = (ResourceToken)other;
			return IsSameAs(token);
		}
		else
		{
			return false;
		}
	}

	/// <summary>
    /// Compares the values of two Int32 identifiers.
	/// </summary>
    /// <returns>Returns true if both share the same Int32 identifier and otherwise false.</returns>
    public Boolean IsSameAs(ResourceToken other)
	{
		// Only the index is compared, so tokens (5, 1) and (5, 2) are equal.
		return other.GetIndex().Equals(GetIndex());
	}

	/// <summary>
    /// Overloads the equality operator to compare the values of two Int32 identifiers.
	/// </summary>
    /// <param name="left">The first identifier to be compared.</param>
    /// <param name="right">The second identifier to be compared.</param>
    /// <returns>Returns true if the identifiers share the same Int32 value and otherwise false.</returns>
	public static Boolean operator == (ResourceToken left, ResourceToken right)
	{
		return left.IsSameAs(right);
	}

	/// <summary>
    /// Overloads the inequality operator to compare the values of two Int32 identifiers.
	/// </summary>
    /// <param name="left">The first Int32 identifier to be compared.</param>
	/// <param name="right">The second Int32 identifier to be compared.</param>
    /// <returns>Returns false if the identifiers share the same Int32 value and otherwise true.</returns>
    public static Boolean operator !=(ResourceToken left, ResourceToken right)
	{
		Boolean result = !(left == right);
		return result;
	}

	/// <summary>
    /// Returns a hash code for the current Int32 identifier.
	/// </summary>
    /// <returns>A hash code for the current Int32 identifier.</returns>
    public override Int32 GetHashCode()
	{
		// The tag is left out of the hash so that tokens which are equal whatever their tags
		// always share a hash code.
		return GetIndex().GetHashCode();
	}

	/// <summary>
	/// Output the value of the Int32 identifier in a string.
	/// </summary>
	/// <returns>Returns the value of the Int32 identifier in a System.String.</returns>
    public override String ToString()
	{
		// The tag is not shown: (5, 1) and (5, 2) both print 5.
		return GetIndex().ToString();
	}
}
