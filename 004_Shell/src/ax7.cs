using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

/// <summary>
/// Label is fixed and Tooltip and GetDescription give empty strings; Convert always yields no
/// badge.
/// </summary>
public sealed class ComponentDescriptor : IPanelDescriptor, IComponentSource
{
	private readonly ICurrentValue<string> _names;
	private readonly IReadOnlyList<ServiceConfigurationPhase>? _items;
	private readonly IReadOnlyList<(string, long)>? _steps;
	private readonly IReadOnlyList<(string, long)>? _flags;

	public string Label => "Blip Access Reports";

	public ICurrentValue<string> GetNames()
	{
		return _names;
	}

	public string? Group => string.Empty;

	public string GetDescription()
	{
		return string.Empty;
	}

	public IReadOnlyList<ServiceConfigurationPhase>? Children { get { return _items; } }

	public BadgeElement? Convert(BadgeRequest request)
	{
		return null;
	}

	public IReadOnlyList<(string, long)>? Steps { get {
			return _steps;
		} }
	public IReadOnlyList<(string, long)>? Flags { get {
			return _flags;
		} }

	/// <summary>
	/// Controls that are not a ContextMenuHost get no menu.
	/// </summary>
	public void ApplyContextMenu(System.Windows.Controls.ContextMenu menu, System.Windows.Controls.Control control)
	{
		if (control is Shell.ContextMenuHost host)
			host.AttachContextMenu(menu);
	}
}

/// <summary>
/// Holds one registry for the process; each BuildFromSources call replaces it as a whole.
/// </summary>
public sealed class ComponentRegistry
{
	private static IHasChildren _current;

	public static IHasChildren GetCurrent()
	{
		return _current;
	}

	private static void SetCurrent(IHasChildren value)
	{
		_current = value;
	}

	/// <summary>
	/// Bindables are added in source order, then the order within each source.
	/// </summary>
	public static void BuildFromSources(List<ServiceSource> sources)
	{
		var builder = new RegistryBuilder();
		foreach (var source in sources) {
			foreach (var bindable in source.GetBindables()) {
				builder.Add(bindable);
			}
		}
		SetCurrent(builder.Build());
	}
}

public static class ObservablePropertyExtensions
{
	/// <summary>
	/// Seeds the subject with the current value so subscribers see it before any change, then
	/// follows later changes of that property.
	/// </summary>
	public static ICurrentValue<TValue> ToObservableProperty<TModel, TValue>(this TModel model, Expression<Func<TModel, TValue>> property) where TModel : INotifyPropertyChanged
	{
		var subject = new SerialCurrentValue<TValue>(property.Compile().Invoke(model), null);
		var values = from change in model.ObservableForProperty(property)
					 select change.Value;
		subject.Succeed(values);
		return subject;
	}
}
