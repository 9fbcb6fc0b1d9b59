/*
 * Shows a modal-style text prompt whose contents, validation and parsing come from an
 * IPromptSource, and reports the outcome as an Optional2 that is Some with the parsed value or
 * None when cancelled. ShowPromptAsync builds and shows the window on the application dispatcher
 * and completes a task from the callback passed to Configure. ShowPrompt wraps that for
 * callback-style callers. Configure wires the input box, the buttons and closing to three
 * delegates that share one completion flag, so each prompt reports exactly one result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls;

namespace Shell;

public sealed partial class PromptWindow : Window
{
    /// <summary>
    /// These delegates are assigned only in Configure and are shared by the event handlers and
    /// OnClosed.
    /// </summary>
    private Action<string> validateInput;
    private Action cancelPrompt;
    private Action<string> submitPrompt;

    public PromptWindow()
    {
        InitializeComponent();
    }

    public static async Task<Optional2<T>> ShowPromptAsync<T>(IPromptSource<T> source, Window? owner)
    {
        var completion = new TaskCompletionSource<Optional2<T>>();
        // Creating the window is queued to the UI dispatcher, so the method can be awaited from
        // any thread.
        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            var window = new PromptWindow();
            window.Configure(source, result =>
            {
                completion.TrySetResult(result);
            });
            if (owner is not null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.Show();
        }));
        // Resolves once the window reports a result, not when BeginInvoke finishes.
        return await completion.Task;
    }

    public static void ShowPrompt<T>(IPromptSource<T> source, Action<Optional2<T>> onResult, Window? owner)
    {
        // Captured before Task.Run so onResult runs back on the UI thread.
        var dispatcher = Application.Current.Dispatcher;
        Task.Run(async () =>
        {
            var result = await ShowPromptAsync(source, owner);
            dispatcher.Invoke(() =>
            {
                onResult(result);
            });
        });
    }

    private void Configure<T>(IPromptSource<T> source, Action<Optional2<T>> onResult)
    {
        Title = source.Title;
        promptLabel.Content = source.GetPrompt();
        inputBox.Text = source.InitialText ?? string.Empty;
        okButton.Content = source.ConfirmText ?? StringTable.Lookup(-274441785);
        HintProperties.SetHint(inputBox, source.Hint);
        inputBox.SelectAll();
        inputBox.Focus();
        validateInput = (string text) =>
        {
            var bag = new ValidationBag();
            source.GetValidator()(text, bag);
            ValidationOutcome outcome = bag.GetOutcome();
            if (outcome.IsValid())
            {
                okButton.IsEnabled = true;
            }
            else
            {
                okButton.IsEnabled = false;
            }
            var status = outcome.IsValid() ? null : new ValidationStatus(string.Join(StringTable.Lookup(-274365808), (IEnumerable<string>)outcome.GetMessages()), outcome.GetSeverity());
            noteControl.ValidationNoteInfo = status;
            valueEditor.ValidationNoteInfo = status;
        };
        inputBox.TextChanged += (object? sender, TextChangedEventArgs e) =>
        {
            validateInput(inputBox.Text);
        };
        // Runs once up front so the OK button and notes match the initial text before any edit.
        validateInput(inputBox.Text);
        // Clicking OK submits and then closes, and Close triggers OnClosed, which calls
        // cancelPrompt; this flag turns that second call into a no-op, so onResult fires only
        // once.
        var isCompleted = false;
        cancelPrompt = () =>
        {
            if (isCompleted)
            {
                return;
            }
            isCompleted = true;
            onResult(Optional2<T>.GetNone());
        };
        submitPrompt = (string text) =>
        {
            if (isCompleted)
            {
                return;
            }
            isCompleted = true;
            onResult(Optional2<T>.Some(source.GetParser()(text)));
        };
        cancelButton.Click += (object? sender, RoutedEventArgs e) =>
        {
            cancelPrompt();
            Close();
        };
        okButton.Click += OnOkClick;
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        submitPrompt(inputBox.Text);
        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        // Closing by any route, such as the title bar, reports None unless a result was already
        // given.
        cancelPrompt();
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        HelpAwareWindowChrome.ApplyChromeToWindow(this);
    }
}
