/*
 * Lists key types for keyed collection properties and kinds of key change, plus a contract whose
 * HoldChanges returns a HoldChangesToken.
 */
namespace Obvilin.Service.Shared.BlipData;

public enum BlipDataPropKeyedCollectionKeyType
{
    Guid = 0,
    String = 1,
    Long = 2,
}

public enum BlipKeyChangeType
{
    RemoveAll = 0,
    Replace = 1,
    Set = 2,
    Remove = 3,
}

public interface ICanHoldChanges
{
    HoldChangesToken HoldChanges();
}
