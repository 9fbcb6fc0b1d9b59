/// <summary>
/// The column set of the CompactContinuousBlock migration, one property per column in table order;
/// Entity Framework takes the column names from these property names.
/// </summary>
internal sealed class CompactBlockRecord<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>
{
    public CompactBlockRecord(T1 compactContinuousBlockID, T2 ipAddressBegin, T3 ipAddressEnd, T4 continuedByCompactContinuousBlockID,
        T5 blockLineage, T6 lineageCreatedTimestamp, T7 instanceCreatedTimestamp, T8 updatedTimestamp, T9 endedTimestamp,
        T10 blockEndTimestamp, T11 isReportable, T12 isBlacklist, T13 currentConditionsXML)
    {
        CompactContinuousBlockID = compactContinuousBlockID;
        IPAddressBegin = ipAddressBegin;
        IPAddressEnd = ipAddressEnd;
        ContinuedByCompactContinuousBlockID = continuedByCompactContinuousBlockID;
        BlockLineage = blockLineage;
        LineageCreatedTimestamp = lineageCreatedTimestamp;
        InstanceCreatedTimestamp = instanceCreatedTimestamp;
        UpdatedTimestamp = updatedTimestamp;
        EndedTimestamp = endedTimestamp;
        BlockEndTimestamp = blockEndTimestamp;
        IsReportable = isReportable;
        IsBlacklist = isBlacklist;
        CurrentConditionsXML = currentConditionsXML;
    }

    public T1 CompactContinuousBlockID { get; private set; }
    public T2 IPAddressBegin { get; private set; }
    public T3 IPAddressEnd { get; private set; }
    public T4 ContinuedByCompactContinuousBlockID { get; private set; }
    public T5 BlockLineage { get; private set; }
    public T6 LineageCreatedTimestamp { get; private set; }
    public T7 InstanceCreatedTimestamp { get; private set; }
    public T8 UpdatedTimestamp { get; private set; }
    public T9 EndedTimestamp { get; private set; }
    public T10 BlockEndTimestamp { get; private set; }
    public T11 IsReportable { get; private set; }
    public T12 IsBlacklist { get; private set; }
    public T13 CurrentConditionsXML { get; private set; }
}
