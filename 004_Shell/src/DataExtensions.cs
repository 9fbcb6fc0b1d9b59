using NodaTime;

public static class DataExtensions
{
    /// <summary>
    /// Each call builds a new BindableList; nothing is cached.
    /// </summary>
    public static BindableList InlinedCast( this IHasChildren sapHost ) => new BindableList( sapHost.GetChildren() );
}
