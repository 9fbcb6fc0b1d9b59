using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// What a prompt window asks: its title and prompt, the entry's hint and starting text, the
/// confirm button's text, how the entry is checked and how it becomes the value.
/// </summary>
public class IPromptSource<T>
{
    private readonly string prompt;
    private readonly Action<string, ValidationBag> validator;
    private readonly Func<string, T> parser;

    public IPromptSource(string title, string prompt, string? hint, string? initialText, Action<string, ValidationBag> validator, Func<string, T> parser, string? confirmText = null)
    {
        Title = title;
        this.prompt = prompt;
        Hint = hint;
        InitialText = initialText;
        this.validator = validator;
        this.parser = parser;
        ConfirmText = confirmText;
    }

    public string Title { get; }

    public string? Hint { get; }

    public string? InitialText { get; }

    public string? ConfirmText { get; }

    public string GetPrompt() => prompt;

    public Action<string, ValidationBag> GetValidator() => validator;

    public Func<string, T> GetParser() => parser;
}

/// <summary>
/// Collects what a validator finds in an entry: errors, and warnings that are milder.
/// </summary>
public sealed class ValidationBag
{
    private readonly List<string> errors = new();
    private readonly List<string> warnings = new();

    public void AddError(string message) => errors.Add(message);

    public void AddWarning(string message) => warnings.Add(message);

    public ValidationOutcome GetOutcome() => new ValidationOutcome(errors.Concat(warnings).ToList(), errors.Count == 0);
}

/// <summary>
/// An entry passes when nothing was found; the severity is mild when all that was found are
/// warnings.
/// </summary>
public sealed class ValidationOutcome
{
    private readonly IReadOnlyList<string> messages;
    private readonly bool isMild;

    public ValidationOutcome(IReadOnlyList<string> messages, bool isMild)
    {
        this.messages = messages;
        this.isMild = isMild;
    }

    public bool IsValid() => messages.Count == 0;

    public IReadOnlyList<string> GetMessages() => messages;

    public bool GetSeverity() => isMild;
}
