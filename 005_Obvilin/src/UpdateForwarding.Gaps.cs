using System;
using Obvilin.Service.Shared;

public static partial class UpdateForwarding
{
  /// <summary>
  /// Pushes the source's current value and every later one into the target, until the scope ends.
  /// </summary>
  public static void Bind<T, TTarget>(StateObservable<T> source, TTarget target, LifetimeScope scope) where TTarget : IPopulatableValue<T>
  {
    IDisposable subscription = ((IObservable<T>)source).Subscribe(value => ForwardUpdate(target, value));
    scope?.AddDisposable(subscription);
  }
}
