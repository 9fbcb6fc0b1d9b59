/*
 * Abstract keyed base whose constructor registers each instance with ObjectRegistry before any
 * subclass constructor body runs.
 */
#nullable enable

public abstract class TrackedObject : IBaseQueryable
{
    public abstract EntryKey GetKey();

    protected TrackedObject()
    {
        ObjectRegistry.Register(this);
    }
}
