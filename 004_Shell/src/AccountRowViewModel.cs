using ActiproSoftware.Windows.Controls;
using DynamicData.Binding;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.BlipData.Common;

public sealed class AccountRowViewModel : EntityBase2, INotifyPropertyChanged
{
	private ClientSession viewModel_;
	private readonly IUpgradeService.InfoSource<AppDataStore.AccountInfo> accountRelatedViewModel_;
	private readonly ContextMenuFactory accountWindowViewModel_;
	private readonly ClientSession viewModelForAccountsContextMenu_;

	internal AccountRowViewModel(
		ClientSession viewModel,
		IUpgradeService.InfoSource<AppDataStore.AccountInfo> accountRelatedViewModel,
		bool isActive,
		ICommand unlockCommand,
		ContextMenuFactory accountWindowViewModel,
		ICommand? doubleClickCommand)
	{
		viewModel_ = viewModel;
		accountRelatedViewModel_ = accountRelatedViewModel;
		accountWindowViewModel_ = accountWindowViewModel;
		// Lock state is read once here. IsLocked and everything derived from it below are
		// get-only, so a row reflects the lock state at construction and a later change needs a
		// new row.
		IsLocked = viewModel.ReceiveRoot().IsLocked_VerificationViaState().Value;
		IsActive = isActive;
		// Exactly one of the lock marker and the action buttons is visible for any row.
		LockVisibility = IsLocked ? Visibility.Visible : Visibility.Collapsed;
		ActionsVisibility = IsLocked ? Visibility.Collapsed : Visibility.Visible;
		OpacityBorderStyle = IsLocked ? OpacityBorderLocked_ : null;
		// Uses the same test as User, so rows shown as "System Services" always get the 0.85
		// opacity border.
		UserIsMainOpacityBorderStyle = viewModel_.Setting().UserAndAccountItem == null ? UserIsMainOpacityBorder_ : null;
		UnlockCommand = unlockCommand;
		viewModelForAccountsContextMenu_ = viewModel;
		AccountsContextMenu = accountWindowViewModel.AccountContextMenu();
		DoubleClickCommand = doubleClickCommand;

		// Account info can arrive on any thread; observing on the UI scheduler keeps the
		// PropertyChanged for Account on the thread that owns the bindings.
		accountRelatedViewModel_.Infos.ObserveOn(RxApp.MainThreadScheduler).Subscribe(this.HandleAccountChanged_);
	}

	/// <summary>
	/// Built once and shared by every row rather than allocated per row.
	/// </summary>
	private static readonly Style OpacityBorderLocked_ = GetOpacityBorderLocked_();
	private static readonly Style UserIsMainOpacityBorder_ = GetUserIsMainOpacityBorder_();

	private static Style GetOpacityBorderLocked_()
	{
		Style s = new Style(typeof(Border));
		s.Setters.Add(new Setter(Border.OpacityProperty, 0.6));
		return s;
	}

	private static Style GetUserIsMainOpacityBorder_()
	{
		Style s = new Style(typeof(Border));
		s.Setters.Add(new Setter(Border.OpacityProperty, 0.85));
		return s;
	}

	public Visibility ActionsVisibility { get; }
	public bool IsLocked { get; }

	public bool IsActive { get; }

	public string ActiveGlyph => this.IsActive ? "s" : "I";
	public FontFamily ActiveGlyphFont => (this.IsActive ? FontFamilies.PrimaryFont() : FontFamilies.SecondaryFont()).Value;
	public Style? OpacityBorderStyle { get; }
	public Style? UserIsMainOpacityBorderStyle { get; }
	public Visibility LockVisibility { get; }
	internal ClientSession GetNode() => this.viewModelForAccountsContextMenu_;
	public ICommand UnlockCommand { get; }
	public ContextMenu AccountsContextMenu { get; }
	public ICommand? DoubleClickCommand { get; }

	public ContextMenu BuildAccountsContextMenu()
	{
		return this.accountWindowViewModel_.AccountContextMenu();
	}

	public string User => this.viewModel_.Setting().UserAndAccountItem is not null ? this.viewModel_.Setting().UserAndAccountItem.User : "System Services";

	public string Account
	{
		get
		{
			// While the info is pending or null, the name from the session setting is shown
			// instead.
			if (!this.accountRelatedViewModel_.Info.IsPending())
			{
				var info = this.accountRelatedViewModel_.Info.Value;
				if (info != null)
				{
					return info.Name + " (" + info.WindowsAccountTypeCaption();
				}
			}
			return this.viewModel_.Setting().AccountItem.Name;
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;
	[RaisesChange]
	protected void RaisePropertyChanged(string value) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(value));

	/// <summary>
	/// The payload is not used; only Account is re-read through its getter.
	/// </summary>
	private void HandleAccountChanged_(IUpgradeService.InfoValue<AppDataStore.AccountInfo> info)
	{
		this.RaisePropertyChanged(nameof(this.Account));
	}
}
