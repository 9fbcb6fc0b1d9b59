using System;

public interface IStringProp : IBaseQueryable
{
    StateObservable<string> GetValueHolder();

    StateObservable<string> GetAccountState() => GetValueHolder();
}

public interface ILongProp : IBaseQueryable
{
    StateObservable<long> GetValueHolder();

    StateObservable<long> GetAccountState() => GetValueHolder();
}

public interface IEnumProp<T> : IBaseQueryable where T : Enum
{
    StateObservable<T> GetValueHolder();
}

public interface IEnumMarker : IBaseQueryable
{
    EntryValue2 ToNameValuePair();

    EntryValue2 GetEntry() => ToNameValuePair();
}

public interface IDeferred<T> : IBaseQueryable
{
    T GetValue();

    T GetState() => GetValue();
}
