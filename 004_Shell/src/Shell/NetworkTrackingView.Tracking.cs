using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Immutable;
using System.Windows;

namespace Shell
{
	public sealed partial class NetworkTrackingView
	{
		/// <summary>
		/// Covers the given content while work is tracked: the app's tracker unless another is
		/// given, and the busy panels inside the content become this panel's children.
		/// </summary>
		public void Attach(FrameworkElement content, TrackingSetting? tracking, bool hideContentWhileBusy)
		{
			coveredContent = content;
			this.hideContentWhileBusy = hideContentWhileBusy;
			BaseNetworkTracking = tracking ?? App.Current()!.GetSchedulerHub();
			var children = FindLogicalDescendants<NetworkTrackingView>(content).ToArray();
			childViews = children.Select(child => new WeakReference<NetworkTrackingView>(child)).ToArray();
			foreach (NetworkTrackingView child in children)
			{
				AdoptChild(child);
			}
		}

		/// <summary>
		/// Shows the tracker's items of this panel's scope, refreshing on each change.
		/// </summary>
		private IDisposable Observe(TrackingSetting tracking, CompositeDisposable disposables)
		{
			if (tracking is null)
			{
				return disposables;
			}
			tracking.GetNodes().AsObservable()
				.Select(all => all.Where(node => node.Scope == trackingScope).ToImmutableList())
				.ObserveOnDispatcher()
				.Subscribe(current =>
				{
					nodes = current;
					knownNodeIds.UnionWith(current.Select(node => node.Id));
					Refresh();
				})
				.DisposeWith(disposables);
			return disposables;
		}
	}
}
