public static class UpdateForwarding
{
  /// <summary>
  /// Pushes one value into a hosted target.
  /// </summary>
  private static void ForwardUpdate<T, TTarget>(TTarget target, T value) where TTarget : IHostedValue<T>
  {
    target.Update(value);
  }
}
