using System;

/// <summary>
/// Reads observation lists, items and info, and takes a change callback.
/// </summary>
public interface IObservationService
{
    void Subscribe(Action callback);
    IpListView? FindIPList(Guid id, Obvilin.BlipData.Common.IPListType listType);
    DetectorTypeModel? FindItem(string name);
    Obvilin.BlipData.Common.ContextObservationInfo? FindContextObservation(long id);

    /// <summary>
    /// The language the detectors' names are looked up in.
    /// </summary>
    static readonly string DetectorNamesDictionaryName = StringTable.Lookup(-274380560);
}
