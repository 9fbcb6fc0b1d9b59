using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive;

/// <summary>
/// Forwards reports of a named source to the log until it is sealed
/// </summary>
public sealed class ReportSink
{
    private readonly string source;
    /// <summary>
    /// One-way flag: once sealed the sink never forwards again.
    /// </summary>
    private bool completed = false;
    /// <summary>
    /// Forwards reports of a named source to the log until it is sealed
    /// </summary>
    /// <param name="a">A report source</param>
    public ReportSink(string a)
    {
        this.source = a;
    }
    /// <summary>
    /// A report source
    /// </summary>
    public string Source { get => this.source; }
    /// <summary>
    /// Records a report
    /// </summary>
    /// <param name="a">A report</param>
    public void Report(string a)
    {
        // Reports after Seal are dropped silently rather than raising an error.
        if (this.completed)
        {
            return;
        }
        else
        {
            LoggerFactory.Log(this.Source, a);
        }
    }
    /// <summary>
    /// Stops forwarding reports
    /// </summary>
    public void Seal()
    {
        this.completed = true;
    }
}
