/*
 * Contract for objects that hand out a HoldChangesToken from HoldChanges.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ICanHoldChanges
  {
    HoldChangesToken HoldChanges();
  }
}
