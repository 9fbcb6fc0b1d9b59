/*
 * A WPF overlay panel that lists a tree of tracked nodes as indented grid rows and works with
 * parent and child panels of the same type to decide which one is shown. Once activated, it
 * watches its BaseNetworkTracking property and re-subscribes each time the value changes, and
 * TearDown disposes those subscriptions. Refresh sets this panel to Busy when it has nodes and to
 * Idle otherwise, passes the refresh on to live children and to the parent, and switches to
 * ParentBusy when the parent is busy. ApplyState then shows or hides the overlay and rebuilds the
 * rows.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System;
using System.Windows.Media;
using System.Linq;
using System.Collections.Immutable;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Generic;
using Obvilin.Known;

namespace Shell
{
	public sealed partial class NetworkTrackingView : UserControl, IActivatableView, IPanelHost, ICriteriaView
	{
		/// <summary>
		/// Guards Activate so the property subscription is wired only once, even if activation
		/// happens again.
		/// </summary>
		private bool activated = false;
		private bool hideContentWhileBusy = false;
		/// <summary>
		/// Re-entrancy guard: a child's Refresh calls back into the parent's Refresh, which would
		/// otherwise loop forever.
		/// </summary>
		private bool isRefreshing = false;
		private string logPrefix = null;

		/// <summary>
		/// Registered with a null default; Activate observes changes to it and TrackItem passes
		/// calls through to it.
		/// </summary>
		public static readonly System.Windows.DependencyProperty BaseNetworkTrackingProperty = DependencyProperty.Register(StringTable.Lookup(-274399238), typeof(TrackingSetting), typeof(NetworkTrackingView), new PropertyMetadata((object)null));

		private static InAppLogger log = InAppLog.MakeLogger(StringTable.Lookup(-274399728));

		/// <summary>
		/// Children and parent are held weakly so that linked panels do not keep each other alive;
		/// dead child entries are pruned in ForEachChildView.
		/// </summary>
		private IReadOnlyList<WeakReference<NetworkTrackingView>> childViews = Array.Empty<WeakReference<NetworkTrackingView>>();
		private readonly HashSet<System.Guid> knownNodeIds = new HashSet<System.Guid>();
		private ImmutableList<TrackingNode> nodes = ImmutableList<TrackingNode>.Empty;
		private WeakReference<NetworkTrackingView> parentView;
		/// <summary>
		/// The first group of a default-format GUID (8 hex characters), used in log lines when
		/// LogPrefix is null.
		/// </summary>
		private string instanceId = System.Guid.NewGuid().ToString().Split('-', StringSplitOptions.None)[0];
		private IDisposable trackedItem;
		private readonly CompositeDisposable subscriptions;
		private readonly TrackingScope trackingScope = new TrackingScope();

		private FrameworkElement coveredContent;

		public string LogPrefix
		{
			get
			{
				return logPrefix;
			}
			set
			{
				logPrefix = value;
			}
		}

		private PanelState state;
		/// <summary>
		/// The state last pushed to the UI, so ApplyState only redoes the visibility work when
		/// state differs from it.
		/// </summary>
		private PanelState appliedState;

		public TrackingSetting BaseNetworkTracking
		{
			get
			{
				return (TrackingSetting)GetValue(BaseNetworkTrackingProperty);
			}
			set
			{
				SetValue(BaseNetworkTrackingProperty, value);
			}
		}

		public NetworkTrackingView()
		{
			InitializeComponent();
			cancelButton.Visibility = Visibility.Collapsed;
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}
			// In design mode the constructor returns before this, so no subscriptions are created
			// and activation is never wired.
			subscriptions = new CompositeDisposable();
			this.WhenActivated(OnActivated);
		}

		private void Activate()
		{
			if (!activated)
			{
				activated = true;
				SerialDisposable trackingSubscription = new SerialDisposable();
				// Each new BaseNetworkTracking value replaces the SerialDisposable's content,
				// which disposes the subscription made for the previous value.
				this.WhenAnyValue((NetworkTrackingView view) => view.BaseNetworkTracking).ObserveOnDispatcher().Subscribe(delegate(TrackingSetting tracking)
				{
					CompositeDisposable trackingDisposables = new CompositeDisposable();
					WriteLog(StringTable.Lookup(-274399318) + BaseNetworkTracking);
					trackingSubscription.Disposable = Observe(tracking, trackingDisposables);
				})
					.DisposeWith(subscriptions);
				trackingSubscription.DisposeWith(subscriptions);
			}
		}

		private void ForEachChildView(Action<NetworkTrackingView> action)
		{
			// Dead references are collected during the loop and removed afterwards, because the
			// list must not change while it is being enumerated. Except also drops duplicate
			// entries.
			ImmutableList<WeakReference<NetworkTrackingView>> val = ImmutableList<WeakReference<NetworkTrackingView>>.Empty;
			foreach (WeakReference<NetworkTrackingView> childView in childViews)
			{
				NetworkTrackingView target;
				if (childView.TryGetTarget(out target))
				{
					action(target);
				}
				else
				{
					val = val.Add(childView);
				}
			}
			if (!val.IsEmpty)
			{
				childViews = childViews.Except(val).ToArray();
			}
		}

		/// <summary>
		/// hasNodes covers only this panel. childrenBusy is true if any live descendant, searched
		/// recursively, has nodes.
		/// </summary>
		private (bool hasNodes, bool childrenBusy) GetBusyState()
		{
			bool flag = nodes.Count > 0;
			bool item = false;
			ForEachChildView(delegate(NetworkTrackingView view)
			{
				var (flag2, flag3) = view.GetBusyState();
				if (flag2 || flag3)
				{
					item = true;
				}
			});
			return (hasNodes: flag, childrenBusy: item);
		}

		private void AttachToParent(NetworkTrackingView parent)
		{
			parentView = new WeakReference<NetworkTrackingView>(parent);
			Refresh();
		}

		private PanelState GetState()
		{
			return state;
		}

		private void Refresh()
		{
			WriteLog(StringTable.Lookup(-274399676) + isRefreshing);
			if (!isRefreshing)
			{
				isRefreshing = true;
				// Only hasNodes decides this panel's own state; busy children do not make it Busy.
				var (flag, _) = GetBusyState();
				if (flag)
				{
					state = PanelState.Busy;
				}
				else
				{
					state = PanelState.Idle;
				}
				// The state is set before the children refresh, so each child's GetState call on
				// this panel sees the new value and not the old one.
				ForEachChildView((NetworkTrackingView view) => view.Refresh());
				WeakReference<NetworkTrackingView> weakReference = parentView;
				if (weakReference != null && weakReference.TryGetTarget(out var target))
				{
					// If this refresh started in the parent, the parent's isRefreshing flag makes
					// this call return at once. ParentBusy then overrides even this panel's own
					// Busy.
					target.RequestRefresh();
					PanelState parentState = target.GetState();
					if (parentState == PanelState.Busy || parentState == PanelState.ParentBusy)
					{
						state = PanelState.ParentBusy;
					}
				}
				ApplyState();
				isRefreshing = false;
				WriteLog(StringTable.Lookup(-274399616));
			}
		}

		private void RequestRefresh()
		{
			Refresh();
		}

		public static IEnumerable<T> FindLogicalDescendants<T>(DependencyObject root) where T : DependencyObject
		{
			// Breadth-first walk of the logical tree that yields matches lazily, without yielding
			// root itself. OfType skips non-element children such as string content.
			Queue<DependencyObject> queue = new Queue<DependencyObject>(new DependencyObject[1] { root });
			while (queue.Any())
			{
				foreach (DependencyObject item in LogicalTreeHelper.GetChildren(queue.Dequeue()).OfType<DependencyObject>())
				{
					if (item is T r)
					{
						yield return r;
					}
					queue.Enqueue(item);
				}
			}
		}

		public IEnumerable<T> FindVisualDescendants<T>(FrameworkElement root) where T : DependencyObject
		{
			// Same breadth-first walk, but over the visual tree, so template parts are included;
			// root is not yielded.
			Queue<DependencyObject> queue = new Queue<DependencyObject>(new FrameworkElement[1] { root });
			T r = default(T);
			while (queue.Count > 0)
			{
				DependencyObject dependencyObject = queue.Dequeue();
				int childrenCount = VisualTreeHelper.GetChildrenCount(dependencyObject);
				for (int i = 0; i < childrenCount; i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);
					if (child is T)
					{
						r = (T)child;
						yield return r;
					}
					queue.Enqueue(child);
				}
			}
		}

		private void WriteLog(string message)
		{
			string text = LogPrefix;
			if (text == null)
			{
				text = instanceId;
			}
			string prefix = text;
			log.Log(StringTable.Lookup(-274362206) + prefix + StringTable.Lookup(-274385254) + message);
		}

		private void ApplyState()
		{
			WriteLog(StringTable.Lookup(-274399574) + Visibility);
			if (state != appliedState)
			{
				// The grid is collapsed first and is made visible again only by BuildRows in the
				// Busy case.
				itemsGrid.Visibility = Visibility.Collapsed;
				switch (state)
				{
				case PanelState.Idle:
					if (coveredContent != null)
					{
						coveredContent.IsEnabled = true;
						coveredContent.Opacity = 1.0;
					}
					Visibility = Visibility.Hidden;
					IsHitTestVisible = false;
					break;
				case PanelState.ParentBusy:
					if (coveredContent != null)
					{
						coveredContent.IsEnabled = false;
						// ParentBusy and Busy both disable the covered content; they differ only
						// in whether this overlay is visible and accepts input.
						coveredContent.Opacity = (hideContentWhileBusy ? 0.0 : 1.0);
					}
					Visibility = Visibility.Hidden;
					IsHitTestVisible = false;
					break;
				case PanelState.Busy:
					if (coveredContent != null)
					{
						coveredContent.IsEnabled = false;
						coveredContent.Opacity = (hideContentWhileBusy ? 0.0 : 1.0);
					}
					Visibility = Visibility.Visible;
					IsHitTestVisible = true;
					BuildRows();
					break;
				}
				WriteLog(StringTable.Lookup(-274399513) + Visibility);
				appliedState = state;
			}
			else if (appliedState == PanelState.Busy)
			{
				itemsGrid.Visibility = Visibility.Collapsed;
				BuildRows();
			}
		}

		private void BuildRows()
		{
			itemsGrid.Visibility = Visibility.Visible;
			// nodes is immutable, so this snapshot cannot change while the rows are built.
			ImmutableList<TrackingNode> currentNodes = nodes;
			itemsGrid.RowDefinitions.Clear();
			itemsGrid.Children.Clear();
			int num = 0;
			foreach (TrackingNode item in currentNodes)
			{
				AddRow(0, item, ref num);
			}
			// num ends as the total count of rows, children included. A single node with no
			// children gives 1 and hides the header; one node with one child gives 2 and shows it.
			headerLabel.Visibility = ((num == 1) ? Visibility.Collapsed : Visibility.Visible);
		}

		public TrackingScope GetTrackingScope()
		{
			return trackingScope;
		}

		public TrackingHandle TrackItem(string name, TrackingKind kind = TrackingKind.Normal, NodeAction action = null)
		{
			// The node is recorded under this panel's own TrackingScope, so its items are grouped
			// by panel.
			TrackingHandle result = BaseNetworkTracking.TrackItem(name, kind, action, GetTrackingScope());
			WriteLog(StringTable.Lookup(-274400973) + name + StringTable.Lookup(-274345712) + kind);
			return result;
		}

		public void BeginTracking()
		{
			// Starting again first disposes any handle that is still held, so only one tracked
			// item is active at a time.
			trackedItem?.Dispose();
			TrackingHandle handle = TrackItem(StringTable.Lookup(-274400982), TrackingKind.Normal, null);
			TaskQueue queue = new TaskQueue();
			TrackingHandle childHandle = null;
			// The delegate captures the childHandle variable rather than its value, so it sees the
			// handle assigned a few lines below.
			queue.Register(delegate
			{
				MessageBoxHelper.Show(Window.GetWindow(this), StringTable.Lookup(-274399284));
				childHandle.Dispose();
			});
			// The NodeAction carries the caption and the queue; AddRow turns it into a button
			// whose click reads the queue's callback.
			childHandle = handle.GetTracker().TrackItem(StringTable.Lookup(-274400934), TrackingKind.Secondary, new NodeAction(StringTable.Lookup(-274400949), queue), null);
			trackedItem = handle;
			cancelButton.Visibility = Visibility.Visible;
		}

		public void TearDown()
		{
			subscriptions.Dispose();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			IDisposable item = trackedItem;
			if (item != null)
			{
				// Cancelling disposes the tracked handle and clears trackedItem. A second
				// BeginTracking disposes any earlier handle still held before replacing it.
				item.Dispose();
				trackedItem = null;
				cancelButton.Visibility = Visibility.Collapsed;
			}
		}

		private void OnActivated(Action<IDisposable> disposables)
		{
			Activate();
		}

		private void AdoptChild(NetworkTrackingView child)
		{
			// Sets the child's weak parent link and refreshes the child, which in turn refreshes
			// this panel through RequestRefresh.
			child.AttachToParent(this);
		}

		/// <summary>
		/// Pre-order layout: each node takes the next row, then its children follow one level
		/// deeper. For node A with children B and C, the rows are A=0, B=1, C=2, with left padding
		/// 0, 4 and 4.
		/// </summary>
		private void AddRow(int depth, TrackingNode node, ref int row)
		{
			Label label = new Label
			{
				Content = node.Description,
				Padding = new Thickness((double)(depth * 4), 0.0, 6.0, 0.0),
				VerticalContentAlignment = VerticalAlignment.Center
			};
			Grid.SetRow(label, row);
			Grid.SetColumn(label, 0);
			itemsGrid.Children.Add(label);
			NodeAction action = node.Command;
			if (action != null)
			{
				Button button = new Button
				{
					Content = action.GetCaption()
				};
				button.Click += delegate
				{
					// The callback is read at click time, and a null value makes the click do
					// nothing.
					action.GetQueue().Callback.Value?.Invoke();
				};
				Grid.SetRow(button, row);
				Grid.SetColumn(button, 1);
				itemsGrid.Children.Add(button);
			}
			itemsGrid.RowDefinitions.Add(new RowDefinition());
			row++;
			foreach (TrackingNode item in node.GetChildren().Value)
			{
				AddRow(depth + 1, item, ref row);
			}
		}
	}
}
