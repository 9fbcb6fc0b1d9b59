using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows.Controls;
using MessagePack;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// The note a validated field shows: its text, and whether it is the mild kind (a value still
/// missing) rather than an error.
/// </summary>
public sealed class ValidationStatus
{
    public ValidationStatus(string text, bool isMild)
    {
        Text = text;
        IsMild = isMild;
    }

    public string Text { get; }

    public bool IsMild { get; }

    public static implicit operator ValidationStatus((string Text, bool IsMild) status) => new ValidationStatus(status.Text, status.IsMild);
}

/// <summary>
/// A form's validation: the failure of each field that has one, the fields the form marks (the
/// caller's choice: filled, required or checked fields), and a token of the inputs it was built from.
/// </summary>
public sealed partial record ValidationReport<TField, TError>(IReadOnlyDictionary<TField, TError> Errors, ImmutableHashSet<TField> InvalidFields, EqualityToken? statusMirror) where TField : notnull;

/// <summary>
/// A view whose fields are validated by field and failure kind.
/// </summary>
public interface IValidatingView<TField, TError>
{
}

/// <summary>
/// The sign-in form's base view.
/// </summary>
public abstract class ViewBase4 : ReactiveUserControl<LoginAccountViewModel>
{
}

namespace Shell
{
    /// <summary>
    /// The validation template's parts: the note beside the field and the text below it. Each shows
    /// its status's text and hides while there is none.
    /// </summary>
    public abstract class ValidationNoteBase : ContentControl
    {
        public static readonly System.Windows.DependencyProperty ValidationNoteInfoProperty = System.Windows.DependencyProperty.Register(
            nameof(ValidationNoteInfo), typeof(ValidationStatus), typeof(ValidationNoteBase), new System.Windows.PropertyMetadata(null, (d, _) => ((ValidationNoteBase)d).Refresh()));

        public ValidationStatus? ValidationNoteInfo
        {
            get => (ValidationStatus?)GetValue(ValidationNoteInfoProperty);
            set => SetValue(ValidationNoteInfoProperty, value);
        }

        public void Refresh()
        {
            Content = ValidationNoteInfo?.Text;
            Opacity = ValidationNoteInfo?.IsMild == true ? 0.7 : 1;
            Visibility = ValidationNoteInfo is null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
    }

    public sealed class ValidationNoteView : ValidationNoteBase
    {
    }

    public sealed class ValidationNoteControl : ValidationNoteBase
    {
    }
}

internal static class EmailValidator
{
    /// <summary>
    /// Text before an at sign and a dot in the domain after it.
    /// </summary>
    internal static bool EmailAddressLooksActual(string email)
    {
        int at = email.IndexOf('@');
        return at > 0 && email.IndexOf('.', at) > at + 1 && !email.EndsWith('.');
    }
}

/// <summary>
/// A sign-in the console asked for: which account (by its login e-mail and discriminant), the
/// account's name and the request it answers.
/// </summary>
internal sealed class LoginVerificationInfo
{
    private readonly string loginEmail;
    private readonly string? loginAlternative;
    private readonly string accountName;
    private readonly long queryId;

    public LoginVerificationInfo(string loginEmail, string? loginAlternative, string accountName, long queryId)
    {
        this.loginEmail = loginEmail;
        this.loginAlternative = loginAlternative;
        this.accountName = accountName;
        this.queryId = queryId;
    }

    public string GetLoginEmailAddress() => loginEmail;

    public string? GetLoginAlternative() => loginAlternative;

    public string GetAccountName() => accountName;

    public long GetQueryId() => queryId;

    /// <summary>
    /// The account is fixed: its discriminant is sent with the sign-in.
    /// </summary>
    public bool IsLocked() => loginAlternative != null;
}

/// <summary>
/// An account the console is signed in to: its login, ID and the name it goes by.
/// </summary>
[MessagePackObject(keyAsPropertyName: false)]
public sealed record AccountStatusModel([property: Key(0)] string Name, [property: Key(1)] Guid Id, [property: Key(2)] string Status);

/// <summary>
/// The account user who signed in, when not the account itself.
/// </summary>
[MessagePackObject(keyAsPropertyName: false)]
public sealed record UserInfo([property: Key(0)] string Name, [property: Key(1)] Guid Id);
