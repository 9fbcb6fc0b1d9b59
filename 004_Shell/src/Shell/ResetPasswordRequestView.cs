using System;
using System.Windows;

namespace Shell
{
	/// <summary>
	/// How a password reset request ended.
	/// </summary>
	public enum WhenDoneResult
	{
		Sent,
		RequestNotSent
	}

	/// <summary>
	/// The window the login window opens when the account must change its password: it holds the
	/// e-mail address to reset and reports how the request ended.
	/// </summary>
	public sealed class ResetPasswordRequestView : Window
	{
		public ResetPasswordRequestView()
		{
			ViewModel = new ResetPasswordRequestViewModel();
		}

		public ResetPasswordRequestViewModel ViewModel { get; }
	}

	public sealed class ResetPasswordRequestViewModel
	{
		public string? Email { get; set; }

		public Action<WhenDoneResult>? WhenDoneAction { get; set; }
	}
}
