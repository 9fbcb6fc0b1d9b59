namespace Obvilin.ClientCommon
{
    /// <summary>
    /// Intepretation of data field, describing reason of that data field (ex. data is largest city of this country)
    /// </summary>
    public enum GeoIPInfoType
    {
        /// <summary>
        /// Looking means a lookup is still in progress; Result means the data field holds an actual
        /// answer.
        /// </summary>
        Looking,
        NoInherentLocation,
        Multiple,
        Unknown,
        Result
    }
}
