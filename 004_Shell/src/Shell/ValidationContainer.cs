/*
 * A content control that presents one wrapped element and tracks keyboard focus on it when that
 * element is a TextBox or PasswordBox. Setting ContentToPresent marks the new element with the
 * attached owner property, which points back to this container. For text and password boxes it
 * also swaps out the previous focus subscription, kept as a single disposable, for a new one.
 * ValidationNoteInfo changes go through OnFocusEntered, and ExplanatoryText changes drive
 * ExplanatoryTextVisibility. Named template parts are fetched on demand by the Find methods.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Markup;

namespace Shell {
	[ContentProperty("ContentToPresent")]
	public sealed class ValidationContainer : System.Windows.Controls.ContentControl {
		private IDisposable? activeBindingReevaluationRegistrationDisposer;
		private bool focused;

		public ValidationContainer() {
			// FindResource throws when the key is missing, so this null check only covers a
			// resource of another type; then the default template stays in place.
			var template = FindResource(StringTable.Lookup(-274410210)) as System.Windows.Controls.ControlTemplate;
			if (template != null) {
				Template = template;
			}
			// Tab navigation skips the container itself and goes straight to the wrapped content.
			IsTabStop = false;
		}

		/// <summary>
		/// WPF calls the change callback only when the new value differs from the old one.
		/// </summary>
		public static readonly DependencyProperty ContentToPresentProperty = DependencyProperty.Register(nameof(ContentToPresent), typeof(object), typeof(ValidationContainer), new UIPropertyMetadata(null, new PropertyChangedCallback(onContentToPresentDependencyPropertyChanged)));
		/// <summary>
		/// Attached to the presented element, so that element carries a reference to the container
		/// that wraps it.
		/// </summary>
		public static DependencyProperty OwnerProperty = DependencyProperty.RegisterAttached(nameof(OwnerProperty), typeof(ValidationContainer), typeof(ValidationContainer));
		public static readonly DependencyProperty ValidationNoteInfoProperty = DependencyProperty.Register(nameof(ValidationNoteInfo), typeof(ValidationStatus), typeof(ValidationContainer), new UIPropertyMetadata(null, new PropertyChangedCallback(onValidationNoteInfoValuePropertyChanged)));
		public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(nameof(LabelText), typeof(string), typeof(ValidationContainer), new PropertyMetadata(null));
		public static readonly DependencyProperty ValidationIrrelevantProperty = DependencyProperty.Register(nameof(ValidationIrrelevant), typeof(bool), typeof(ValidationContainer), new PropertyMetadata(false));

		public static readonly DependencyProperty ExplanatoryTextProperty = DependencyProperty.Register(nameof(ExplanatoryText), typeof(string), typeof(ValidationContainer), new UIPropertyMetadata(null, new PropertyChangedCallback(onExplanatoryTextDependencyPropertyChanged)));
		public static readonly DependencyProperty ExplanatoryTextVisibilityProperty = DependencyProperty.Register(nameof(ExplanatoryTextVisibility), typeof(System.Windows.Visibility), typeof(ValidationContainer), new PropertyMetadata(System.Windows.Visibility.Collapsed));

		/// <summary>
		/// Each Find method returns null when the named part is absent or is of another type, and
		/// finds parts only after the template has been applied to this control.
		/// </summary>
		internal System.Windows.Controls.Primitives.Popup? FindPopup() => Template.FindName("optnPopup", this) as System.Windows.Controls.Primitives.Popup;

		internal void OnTemplateReady() { }

		internal void OnFocusEntered() { }

		internal void OnFocusLeft() { }

		internal ValidationNoteView? FindHeader() => Template.FindName("view", this) as ValidationNoteView;

		internal ValidationNoteControl? FindFooter() => Template.FindName("validationDescription", this) as ValidationNoteControl;

		/// <summary>
		/// The old value is passed along so the handler can compare it with the new content.
		/// </summary>
		private static void onContentToPresentDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs a) => (d as ValidationContainer)?.registerNotDelayedEventHandlerToValueToPresent(a.OldValue);

		private void registerNotDelayedEventHandlerToValueToPresent(object? p) {
			(ContentToPresent as UIElement)?.SetValue(OwnerProperty, this);

			// Focus tracking is set up only for a TextBox or PasswordBox, and only when the
			// content is a different object than before.
			if (ContentToPresent is System.Windows.Controls.Control c && (c is System.Windows.Controls.TextBox || c is System.Windows.Controls.PasswordBox) && p != ContentToPresent) {
				// Disposing the earlier registration runs its cleanup: it clears focused, calls
				// OnFocusLeft and unhooks the handlers from the previous control.
				activeBindingReevaluationRegistrationDisposer?.Dispose();
				activeBindingReevaluationRegistrationDisposer = null;

				// The handlers are kept in locals so the cleanup can remove these exact delegate
				// instances, because a new lambda would not match for unsubscription.
				var w = new System.Windows.Input.KeyboardFocusChangedEventHandler((_, _) => { focused = true; OnFocusEntered(); });
				c.GotKeyboardFocus += w;
				var l = new System.Windows.Input.KeyboardFocusChangedEventHandler((_, _) => { focused = false; OnFocusLeft(); });
				c.LostKeyboardFocus += l;

				// The closure captures c, w and l, so disposing it later detaches from the control
				// it was built for, even after ContentToPresent has moved on.
				activeBindingReevaluationRegistrationDisposer = Disposable.Create(() => { focused = false; OnFocusLeft(); c.GotKeyboardFocus -= w; c.LostKeyboardFocus -= l; });
			}
		}

		public object? ContentToPresent {
			get => GetValue(ContentToPresentProperty);
			set => SetValue(ContentToPresentProperty, value);
		}
		private static void onValidationNoteInfoValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs _) => (d as ValidationContainer)?.reevaluateValuePresenterDesignedValidationNote();
		/// <summary>
		/// A new validation status takes the same path as focus entering.
		/// </summary>
		private void reevaluateValuePresenterDesignedValidationNote() => OnFocusEntered();

		public ValidationStatus? ValidationNoteInfo {
			get => (ValidationStatus?)GetValue(ValidationNoteInfoProperty);
			set => SetValue(ValidationNoteInfoProperty, value);
		}
		public string? LabelText {
			get => (string?)GetValue(LabelTextProperty);
			set => SetValue(LabelTextProperty, value);
		}
		public bool ValidationIrrelevant {
			get => (bool)GetValue(ValidationIrrelevantProperty);
			set => SetValue(ValidationIrrelevantProperty, value);
		}
		/// <summary>
		/// Computed on every read rather than stored: ValidationIrrelevant true gives Collapsed,
		/// false gives Visible.
		/// </summary>
		public System.Windows.Visibility ValidationVisibility => ValidationIrrelevant ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

		/// <summary>
		/// Only a non-null new string updates visibility: "  " gives Collapsed and "Hint" gives
		/// Visible, while null leaves the previous visibility unchanged.
		/// </summary>
		private static void onExplanatoryTextDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs a) { if (d as ValidationContainer is {} c && a.NewValue as string is {} v) c.ExplanatoryTextVisibility = string.IsNullOrWhiteSpace(v) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; }
		public string? ExplanatoryText {
			get => (string?)GetValue(ExplanatoryTextProperty);
			set => SetValue(ExplanatoryTextProperty, value);
		}
		public System.Windows.Visibility ExplanatoryTextVisibility {
			get => (System.Windows.Visibility)GetValue(ExplanatoryTextVisibilityProperty);
			set => SetValue(ExplanatoryTextVisibilityProperty, value);
		}
	}
}
