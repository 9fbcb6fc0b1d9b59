/*
 * Defines one lens interface per scalar kind: bool, bytes, UTC date-time, Guid, long and string.
 * All share one shape: the containing group, the property name, a getter, a setter that reads from
 * a matching modification source, and a reset. The getters for value types return nullable values.
 */
using System;

namespace Obvilin.Service.Shared.BlipData;

//
// A lens property allows you to get/set the value of a property held on your behalf in a group object.
//
public interface ILensPropBool<TContainingGroup>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    bool? GetCurrentValue();

    /// <summary>
    /// The setter takes a source rather than a plain value, so the lens obtains the new value
    /// through the source's GetValue.
    /// </summary>
    void SetCurrentValue(ILensModificationBoolSource source);

    void ResetValue();
}

public interface ILensPropBytes<TContainingGroup>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    byte[] GetCurrentValue();

    void SetCurrentValue(ILensModificationBytesSource source);

    void ResetValue();
}

public interface ILensPropDateTimeUTC<TContainingGroup>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    DateTime? GetCurrentValue();

    void SetCurrentValue(ILensModificationDateTimeUTCSource source);

    void ResetValue();
}

public interface ILensPropGuid<TContainingGroup>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    Guid? GetCurrentValue();

    void SetCurrentValue(ILensModificationGuidSource source);

    void ResetValue();
}

public interface ILensPropLong<TContainingGroup>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    long? GetCurrentValue();

    void SetCurrentValue(ILensModificationLongSource source);

    void ResetValue();
}

public interface ILensPropString<TContainingGroup>
{
    TContainingGroup Group { get; }

    string PropName { get; }

    string GetCurrentValue();

    void SetCurrentValue(ILensModificationStringSource source);

    void ResetValue();
}
