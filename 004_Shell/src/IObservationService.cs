using System;

/// <summary>
/// Reads observation lists, items and info, and takes a change callback.
/// </summary>
public interface IObservationService
{
    void Subscribe(Action callback);
    bzn? GetList(Guid id, Obvilin.BlipData.Common.IPListType listType);
    DetectorTypeModel? FindItem(string name);
    Obvilin.BlipData.Common.ContextObservationInfo? GetObservationInfo(long id);
}
