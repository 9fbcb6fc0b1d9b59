using NodaTime;

public static class DataExtensions
{
    /// <summary>
    /// Each call builds a new bkd; nothing is cached.
    /// </summary>
    public static bkd InlinedCast( this IHasChildren sapHost ) => new bkd( sapHost.__n3eafbe8a1fd1f91c0a72e9b2() );
}
