/*
 * Forwards a value to any target that implements IPopulatableValue by calling its Update method.
 */
using Obvilin.Service.Shared;

public static partial class UpdateForwarding
{
  private static void ForwardUpdate<T, TTarget>(TTarget target, T value) where TTarget : IPopulatableValue<T>
  {
    target.Update(value);
  }
}
