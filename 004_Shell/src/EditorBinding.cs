using System.Collections.Generic;
using System.Linq;

using Obvilin.BlipData.Common;

public sealed class EditorBinding
{
	private readonly IReadOnlyList<NamedValue> items;

	/// <summary>
	/// Orders the values of <paramref name="valueGroup"/> by the order given in <paramref name="priorities"/>.
	/// Values without a configured order are appended at the end.
	/// </summary>
	public EditorBinding(
		EnumeratedValueGroupModel valueGroup,
		EnumeratedValueGroup? priorities)
	{
		if (priorities is not null)
		{
			var enumeratedValueGroup = priorities;

			// An order that does not parse gives a null key, and null sorts before every number;
			// orders "2", "x", "1" come out as x, 1, 2.
			var sortedValues = enumeratedValueGroup.Values.Values
				.Select(x => (Priority: ParseOrderKey(x.Order), x))
				.OrderBy(x => x.Priority);
			var filters = new List<NamedValue>(valueGroup.GetOverrides().Count);
			// ToDictionary throws if two overrides share a Value.
			var mapped = valueGroup.GetOverrides()
				.Select(x => new NamedValue(x.Value.Value, x.Value.DisplayName))
				.ToDictionary(x => x.Value);

			foreach (var (_, value) in sortedValues)
			{
				// Remove takes each override at most once, so repeated entries in priorities add
				// nothing twice.
				if (mapped.Remove(value.Value, out var eRuleInfo))
				{
					filters.Add(eRuleInfo);
				}
			}

			// Overrides with no configured order follow, in dictionary enumeration order.
			foreach (var value in mapped.Values)
			{
				filters.Add(value);
			}

			this.items = filters;
		}
		else
		{
			this.items = valueGroup.GetOverrides().Select(
				x => new NamedValue(x.Value.Value, x.Value.DisplayName)).ToArray();
		}
	}

	/// <summary>
	/// Create from an already ordered set of values.
	/// </summary>
	public EditorBinding(IReadOnlyList<NamedValue> items)
	{
		this.items = items;
	}

	/// <summary>
	/// Get the ordered values.
	/// </summary>
	public IReadOnlyList<NamedValue> GetItems()
	{
		return this.items;
	}

	internal static long? ParseOrderKey(
		string? value)
	{
		// Null, empty or non-numeric text gives null rather than throwing.
		return long.TryParse(value, out var result) ? result : null;
	}
}
