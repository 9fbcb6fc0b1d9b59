/*
 * Closes ReactiveUserControl over AccessLogViewModel as a non-generic base class.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

namespace Shell
{
    public class AccessLogViewBase :
        ReactiveUserControl<AccessLogViewModel>
    {
    }
}
