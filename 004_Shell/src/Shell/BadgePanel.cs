/*
 * Lays a title, a hosted control and a notice overlay into a WPF Grid, and dims the panel when the
 * service's configuration phase or its capability requirements rule it out. AttachToHost builds a
 * nested BadgeView and subscribes it to the profile phase stream and to the client root. Each new
 * root replaces the subscription to the required-capability set. Both streams are marshalled to
 * the dispatcher, and every update recomputes a BadgeState whose three flags decide which notices
 * show, whether title and content are visible, and the panel's Opacity. Badge lists arrive through
 * SetBadges, which feeds both an observable current value and the CurrentBadges wrapper, raising
 * property-change events for bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DynamicData;
using Obvilin;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

namespace Shell
{
	public sealed class BadgePanel : PanelBase, System.ComponentModel.INotifyPropertyChanged
	{
		private readonly IPanelDescriptor descriptor;
		private System.Windows.Controls.Control content;
		private readonly string panelId;
		private System.Windows.Controls.Grid host;
		private readonly System.Collections.Generic.HashSet<ServiceConfigurationPhase> availableDuringPhases;
		private double opacity;
		private ServiceGroup group;
		/// <summary>
		/// Holds the converted target and whether conversion has happened yet, so a null result is
		/// still treated as cached.
		/// </summary>
		private System.ValueTuple<BadgeElement, bool> cachedTarget = new System.ValueTuple<BadgeElement, bool>(null, false);
		/// <summary>
		/// Starts as an empty list so Badges and CurrentBadges are never null before the first
		/// SetBadges call.
		/// </summary>
		private readonly MutableCurrentValue<System.Collections.Generic.IReadOnlyList<Badge>> badges = new MutableCurrentValue<System.Collections.Generic.IReadOnlyList<Badge>>(System.Array.Empty<Badge>(), null);
		private BadgeCollection currentBadges = BadgeCollection.Empty();

		public BadgePanel(IPanelDescriptor descriptor)
		{
			this.descriptor = descriptor;
			panelId = descriptor.GetDescription();
			// A null Children list means the panel is available in every phase of ServiceConfigurationPhase.
			availableDuringPhases = System.Linq.Enumerable.ToHashSet<ServiceConfigurationPhase>((descriptor.Children ?? System.Enum.GetValues<ServiceConfigurationPhase>()));
			CurrentBadges = new BadgeCollection(badges.Value);
			Opacity = 1;
		}

		public string PanelID => panelId;

		public System.Collections.Generic.HashSet<ServiceConfigurationPhase> AvailableDuringPhases => availableDuringPhases;

		public double Opacity
		{
			get
			{
				return opacity;
			}
			private set
			{
				opacity = value;
			}
		}

		public string Label => descriptor.Label;

		/// <summary>
		/// Converts only on the first call; every later call returns that first result and ignores
		/// its request argument.
		/// </summary>
		public BadgeElement ResolveTarget(BadgeRequest request)
		{
			if (!cachedTarget.Item2)
			{
				cachedTarget = new System.ValueTuple<BadgeElement, bool>(descriptor.Convert(request), true);
			}
			return cachedTarget.Item1;
		}

		/// <summary>
		/// Renders the element's whole window at device resolution, crops out the element, and puts
		/// the image on the clipboard.
		/// </summary>
		private void CopyToClipboard(FrameworkElement element)
		{
			var window = Window.GetWindow(element);
			var source = PresentationSource.FromVisual(window);
			double dpiX;
			double dpiY;
			if (source != null && source.CompositionTarget != null)
			{
				// TransformToDevice holds the display scale, so at 150% M11 is 1.5 and dpiX
				// becomes 144; without a composition target, 96 (scale 1) is assumed.
				dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
				dpiY = 96 * source.CompositionTarget.TransformToDevice.M22;
			}
			else
			{
				dpiX = 96;
				dpiY = 96;
			}
			// Window sizes are in 96-DPI units; an 800-unit-wide window at 144 DPI gives a
			// 1200-pixel bitmap.
			var width = (int)Math.Round(window.ActualWidth * dpiX / 96);
			var height = (int)Math.Round(window.ActualHeight * dpiY / 96);
			var bitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Pbgra32);
			bitmap.Render(window);
			// Element corners are mapped into window coordinates, then scaled like the bitmap, so
			// an element at x=100 starts at pixel 150 at 144 DPI.
			var topLeft = element.TranslatePoint(new Point(0, 0), window);
			var bottomRight = element.TranslatePoint(new Point(element.ActualWidth, element.ActualHeight), window);
			// The whole window is rendered, then cut down to the element's bounds in window
			// coordinates scaled to device pixels. The bounds are rounded to whole pixels for Int32Rect.
			Clipboard.SetImage(BitmapFrame.Create(new CroppedBitmap(bitmap, new Int32Rect((int)Math.Round(topLeft.X * dpiX / 96), (int)Math.Round(topLeft.Y * dpiY / 96), (int)Math.Round((bottomRight.X - topLeft.X) * dpiX / 96), (int)Math.Round((bottomRight.Y - topLeft.Y) * dpiY / 96)))));
		}

		/// <summary>
		/// Marks the command handled before opening the descriptor's group in the application
		/// pipeline.
		/// </summary>
		private void OnShowGroupExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			var groupName = descriptor.Group;
			e.Handled = true;
			App.Current().GetPipeline().Open(groupName);
		}

		public ICurrentValue<System.Collections.Generic.IReadOnlyList<Badge>> Badges => badges.CurrentValue;

		public BadgeCollection CurrentBadges
		{
			get
			{
				return currentBadges;
			}
			set
			{
				// Skipping equal values avoids raising a change notification when nothing differs.
				if (object.Equals(value, currentBadges))
				{
					return;
				}
				currentBadges = value;
				RaisePropertyChanged(StringTable.Lookup(-274431018));
			}
		}

		public ServiceGroup Group
		{
			get
			{
				return group;
			}
			set
			{
				group = value;
			}
		}

		/// <summary>
		/// Updates the observable value first, then raises a notification, then replaces
		/// CurrentBadges, whose setter raises a further notification only if the new collection is
		/// not equal to the old one.
		/// </summary>
		public void SetBadges(System.Collections.Generic.IReadOnlyList<Badge> newBadges)
		{
			badges.Update(newBadges);
			RaisePropertyChanged(StringTable.Lookup(-274431030));
			CurrentBadges = new BadgeCollection(newBadges);
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		[RaisesChange]
		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Clears the grid and tears down the content view only when the grid is the current host;
		/// the content reference is dropped in either case.
		/// </summary>
		public void DetachFromHost(System.Windows.Controls.Grid grid)
		{
			if (host == grid)
			{
				grid.Children.Clear();
				(content as ICriteriaView)?.TearDown();
			}
			content = null;
		}

		/// <summary>
		/// Every call adds two more row definitions to the grid, so it expects a grid that has no
		/// rows yet.
		/// </summary>
		public void AttachToHost(System.Windows.Controls.Grid grid, System.Windows.Controls.Control control, ClientServices services)
		{
			host = grid;
			content = control;
			var view = new BadgeView
			{
				panel = this,
				state = new BadgeState(false, false, false),
				availableText = new System.Windows.Controls.TextBlock { Text = "This panel is not available in the service's current phase." },
				outdatedText = new System.Windows.Controls.TextBlock { Text = "This console is too old for this panel." },
				unsatisfiedText = new System.Windows.Controls.TextBlock { Text = "The service does not yet support this panel." },
				titleLabel = new System.Windows.Controls.Label(),
				subscription = new System.Reactive.Disposables.SerialDisposable()
			};
			// The notice panel starts collapsed and holds all three notices; ApplyState shows only
			// those whose flag is set.
			view.messagePanel = new System.Windows.Controls.StackPanel { Visibility = System.Windows.Visibility.Collapsed, Children = { view.availableText, view.outdatedText, view.unsatisfiedText } };
			view.SetTitle(Label);
			// The title sits above the content; the notice panel covers both while it is shown.
			grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
			grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
			System.Windows.Controls.Grid.SetRow(control, 1);
			// Spanning both rows lets the notice panel lie over the title and the content
			// together.
			System.Windows.Controls.Grid.SetRowSpan(view.messagePanel, 2);
			grid.Children.Add(view.titleLabel);
			grid.Children.Add(control);
			grid.Children.Add(view.messagePanel);
			// All three subscriptions live until the client context ends; disposing the serial
			// holder also disposes the current requirements subscription.
			services.GetContext().DisposeAtEnd(view.subscription);
			services.GetContext().DisposeAtEnd(services.GetProfiles().ObserveOnDispatcher().Subscribe(view.UpdateForPhase));
			// Null roots are skipped, so the requirements subscription keeps its last root until a
			// non-null one arrives.
			services.GetContext().DisposeAtEnd(services.GetClientRoot().AsObservable().Where(root => root != null).ObserveOnDispatcher().Subscribe(view.SubscribeRequirements));
		}

		/// <summary>
		/// Accepts only when the descriptor is an IControlFilter and a control is currently
		/// attached; any other case is false.
		/// </summary>
		public bool CanAttach(ILabeledItem item)
		{
			return descriptor switch
			{
				IControlFilter filter when content is { } control => filter.Accepts(control, item),
				_ => false
			};
		}

		/// <summary>
		/// Carries one capability name so its Matches method can serve as the FirstOrDefault
		/// predicate; comparison is ordinal string equality.
		/// </summary>
		private sealed class CapabilityOutdatedMatcher
		{
			public CapabilityOutdatedMatcher()
			{
			}

			internal bool Matches(Obvilin.BlipData.Common.RequiredCapability capability)
			{
				return capability.Capability == capabilityName;
			}

			public string capabilityName;
		}

		/// <summary>
		/// Each flag being true means one reason to block the panel.
		/// </summary>
		private sealed record BadgeState(bool IsAvailable, bool IsOutdated, bool IsUnsatisfied);

		private sealed class BadgeView
		{
			public BadgeView()
			{
			}

			internal void ApplyState(BadgeState newState)
			{
				state = newState;
				// Hidden, not Collapsed, keeps the title and content taking up their layout space
				// while the notices cover them.
				if (newState.IsAvailable || newState.IsOutdated || newState.IsUnsatisfied)
				{
					availableText.Visibility = newState.IsAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
					outdatedText.Visibility = newState.IsOutdated ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
					unsatisfiedText.Visibility = newState.IsUnsatisfied ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
					messagePanel.Visibility = System.Windows.Visibility.Visible;
					titleLabel.Visibility = panel.content.Visibility = System.Windows.Visibility.Hidden;
					panel.Opacity = 0.65;
					panel.RaisePropertyChanged(StringTable.Lookup(-274431969));
				}
				else
				{
					messagePanel.Visibility = System.Windows.Visibility.Collapsed;
					titleLabel.Visibility = panel.content.Visibility = System.Windows.Visibility.Visible;
					panel.Opacity = 1;
					panel.RaisePropertyChanged(StringTable.Lookup(-274431969));
				}
			}

			/// <summary>
			/// Assigning to the SerialDisposable disposes the previous root's subscription, so only
			/// the latest root is observed.
			/// </summary>
			internal void SubscribeRequirements(Obvilin.BlipData.ObvilinService.Client.Root root)
			{
				// The handler delegate is created once and reused for each later root.
				subscription.Disposable = root.Configuration.Requirements.RequiredCapabilities.ObservableCache.Connect().ToCollection().ObserveOnDispatcher().Subscribe(changeHandler ?? (changeHandler = EvaluateRequirements));
			}

			/// <summary>
			/// Starts from the current state so the phase flag set by UpdateForPhase is kept while
			/// both requirement flags are recomputed.
			/// </summary>
			internal void EvaluateRequirements(System.Collections.Generic.IReadOnlyCollection<Obvilin.BlipData.Common.RequiredCapability> capabilities)
			{
				var newState = state;
				if (outdatedRequirements == null)
				{
					newState = newState with { IsOutdated = false };
				}
				else
				{
					// Outdated when any listed capability is present with a MinimumVersion above
					// the listed version; for ("X", 3), a service demanding version 5 sets it,
					// while an absent "X" does not.
					var outdated = false;
					foreach ((string name, long version) in outdatedRequirements)
					{
						var matcher = new CapabilityOutdatedMatcher();
						matcher.capabilityName = name;
						var capability = capabilities.FirstOrDefault(matcher.Matches);
						if (capability is { MinimumVersion: var minimumVersion } && minimumVersion > version)
						{
							outdated = true;
							break;
						}
					}
					newState = newState with { IsOutdated = outdated };
				}
				if (unsatisfiedRequirements == null)
				{
					newState = newState with { IsUnsatisfied = false };
				}
				else
				{
					// Unsatisfied when any listed capability is absent or its MinimumVersion is
					// below the listed version; for ("Y", 4), a reported version of 2 or a missing
					// "Y" sets it, and 4 or higher clears it.
					var unsatisfied = false;
					foreach ((string name, long version) in unsatisfiedRequirements)
					{
						var missing = true;
						var matcher = new CapabilityUnsatisfiedMatcher();
						matcher.capabilityName = name;
						var capability = capabilities.FirstOrDefault(matcher.Matches);
						// A null result means the capability was not found, which counts the same
						// as too low a version.
						var satisfied =
						capability switch
						{
							{ MinimumVersion: var minimumVersion, } => minimumVersion >= version,
							_ => default(bool?)
						};
						if (satisfied == true)
						{
							missing = false;
						}
						if (missing)
						{
							unsatisfied = true;
							break;
						}
					}
					newState = newState with { IsUnsatisfied = unsatisfied };
				}
				ApplyState(newState);
			}

			internal void SetTitle(string title)
			{
				titleLabel.Content = title;
			}

			/// <summary>
			/// IsAvailable is set to true when the phase is not in the panel's phase set, which
			/// shows the "not available" notice.
			/// </summary>
			internal void UpdateForPhase(ServiceConfigurationPhase phase)
			{
				var available = panel.AvailableDuringPhases.Contains(phase);
				ApplyState(state with { IsAvailable = !available });
			}

			public BadgePanel panel;
			public BadgeState state;
			public System.Windows.Controls.TextBlock availableText;
			public System.Windows.Controls.TextBlock outdatedText;
			public System.Windows.Controls.TextBlock unsatisfiedText;
			public System.Windows.Controls.StackPanel messagePanel;
			public System.Windows.Controls.Label titleLabel;
			public System.Reactive.Disposables.SerialDisposable subscription;
			/// <summary>
			/// Pairs of capability name and version; when a list is null, its flag is simply
			/// cleared.
			/// </summary>
			public System.Collections.Generic.IReadOnlyList<System.ValueTuple<string, long>> outdatedRequirements;
			public System.Collections.Generic.IReadOnlyList<System.ValueTuple<string, long>> unsatisfiedRequirements;
			public System.Action<System.Collections.Generic.IReadOnlyCollection<Obvilin.BlipData.Common.RequiredCapability>> changeHandler;
		}

		/// <summary>
		/// Same name match as CapabilityOutdatedMatcher, used by the unsatisfied check.
		/// </summary>
		private sealed class CapabilityUnsatisfiedMatcher
		{
			public CapabilityUnsatisfiedMatcher()
			{
			}

			internal bool Matches(Obvilin.BlipData.Common.RequiredCapability capability)
			{
				return capability.Capability == capabilityName;
			}

			public string capabilityName;
		}
	}
}
