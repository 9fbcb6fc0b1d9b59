using System;

/// <summary>
/// Passes an identity conversion, so the entered text is used unchanged.
/// </summary>
public sealed class ProcessedRequest : IPromptSource<string>
{
	public ProcessedRequest(
		[NameRule] string name,
		[NameRule] string label,
		[Targetable] string? description,
		[Targetable] string? placeholder,
		[NameRule] Action<string, ValidationBag> validate,
		[Targetable] string? defaultValue = null)
		: base(name, label, description, placeholder, validate, value => value, defaultValue)
	{
	}
}
