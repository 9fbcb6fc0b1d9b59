using System;
using System.ComponentModel;
using System.Threading;

/// <summary>
/// Base for tree items that notify bindings and carry a change counter.
/// </summary>
public abstract class TreeItemBase : INotifyPropertyChanged
{
    private PropertyChangedEventHandler propertyChanged;
    /// <summary>
    /// Protected so subclasses can bump it without raising Schedule.
    /// </summary>
    protected int version;

    public abstract string DepthID
    {
        get;
    }

    public abstract bool IsSelfOrAnyChildrenSelected
    {
        get;
    }

    public abstract string FullName
    {
        get;
    }

    protected TreeItemBase()
    {
    }

    /// <summary>
    /// Lock-free subscribe: retry the combine until no other thread swapped the delegate between
    /// read and write.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler a = propertyChanged;
            PropertyChangedEventHandler b;
            do
            {
                b = a;
                PropertyChangedEventHandler c = (PropertyChangedEventHandler)Delegate.Combine(b, value);
                a = Interlocked.CompareExchange(ref propertyChanged, c, b);
            }
            while ((object)a != b);
        }
        remove
        {
            PropertyChangedEventHandler a = propertyChanged;
            PropertyChangedEventHandler b;
            do
            {
                b = a;
                PropertyChangedEventHandler c = (PropertyChangedEventHandler)Delegate.Remove(b, value);
                a = Interlocked.CompareExchange(ref propertyChanged, c, b);
            }
            while ((object)a != b);
        }
    }

    public int Version
    {
        get
        {
            return version;
        }
    }

    protected virtual void OnPropertyChanged(string a)
    {
        // Copied to a local so a concurrent unsubscribe cannot null it between the check and the
        // call.
        PropertyChangedEventHandler handler = propertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(a));
        }
    }

    public virtual void Refresh()
    {
    }

    /// <summary>
    /// Not atomic; concurrent callers can lose increments. Raises Schedule, not Version, so
    /// bindings listen on that name.
    /// </summary>
    public virtual void IncrementVersion()
    {
        version++;
        OnPropertyChanged("Schedule");
    }

    internal abstract void VisitChildren(Action<LeafItem> a);
}
