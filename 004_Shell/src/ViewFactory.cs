using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

public sealed partial class ViewFactory : IPanelDescriptor {
	private readonly IReadOnlyList<(string s, long l)>? counters;

	private readonly IReadOnlyList<(string s, long l)>? gauges;

	private readonly ICurrentValue<string> names;

	/// <summary>
	/// The label and description come from the string table by numeric id.
	/// </summary>
	public string Label
	{
		get { return StringTable.Lookup(-274347037); }
	}

	public ICurrentValue<string> GetNames()
	{
		return names;
	}

	public string? Group {
		get { return name; }
	}

	private readonly string? name;

	public string GetDescription()
	{
		return StringTable.Lookup(-274390946);
	}

	/// <summary>
	/// No badge is ever produced for this panel.
	/// </summary>
	public BadgeElement? Convert(BadgeRequest request)
	{
		return null;
	}

	public IReadOnlyList<(string s, long l)>? Counters {
		get { return counters; }
	}

	public IReadOnlyList<(string s, long l)>? Gauges {
		get { return gauges; }
	}

	/// <summary>
	/// Every call builds a new view and a new message subscription, so each control receives
	/// endpoint updates on its own.
	/// </summary>
	public Control CreateControl(ClientServices services, BadgeElement? badge)
	{
		ViewBinding binding = new ViewBinding();
		binding.view		= new Shell.MetricsPanelView();
		services.GetMessages().Subscribe(binding.OnUpdate);
		binding.view.ViewModel.SetAvailableObvilinServiceSource(services.GetSelection());
		return binding.view;
	}

	private sealed class ViewBinding {
		public Shell.MetricsPanelView view;

		public ViewBinding()
		{
		}

		/// <summary>
		/// Each service message replaces the view's current endpoint.
		/// </summary>
		internal void OnUpdate(IServiceConfigurationConnection endpoint)
		{
			view.Endpoint = endpoint;
		}
	}
}
