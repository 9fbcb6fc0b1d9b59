/*
 * Attribute for methods, properties, fields and parameters carrying a key string, left unset by
 * the parameterless constructor.
 */
using System;

[AttributeUsage( AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter )]
public sealed class LookupKeyAttribute : Attribute
{
	private readonly string sapKey;

	public LookupKeyAttribute()
	{
	}

	public LookupKeyAttribute( [NameRule] string sapKey )
	{
		this.sapKey = sapKey;
	}

	[Targetable]
	public string Key => sapKey;
}
