using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

/// <summary>
/// Extension methods for WPF Button.
/// </summary>
public static class ButtonExtensions
{
    /// <summary>
    /// Invokes this button through its automation peer.
    /// </summary>
    /// <param name="this">Button to click.</param>
    public static void InvokeButton(this Button @this)
    {
        // Going through the automation peer raises Click as a UI press would. It does nothing if
        // the peer offers no Invoke pattern.
        if (new ButtonAutomationPeer(@this).GetPattern(PatternInterface.Invoke) is IInvokeProvider invokeProvider)
            invokeProvider.Invoke();
    }

    /// <summary>
    /// A disabled button is silently ignored.
    /// </summary>
    public static void InvokeIfEnabled(this Button @this)
    {
        if (@this.IsEnabled) // Normal click when button is enabled.
            @this.InvokeButton();
    }
}
