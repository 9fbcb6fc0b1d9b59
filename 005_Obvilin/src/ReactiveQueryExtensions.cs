/*
 * Adds StateObservable operators for parsing enums, switching to a selected observable and casting
 * values. Bind seeds an ObservableValue from the selector's current result. It then routes each
 * later source change to a BindClosure, and that subscription is tied to the scope.
 */
using System;

public static partial class ReactiveQueryExtensions
{
    /// <summary>
    /// Null or unparseable strings yield defaultValue; numeric strings such as "5" also parse, even
    /// when no member has that value.
    /// </summary>
    public static StateObservable<TProjected> SelectEnumOrDefault<TProjected>(this StateObservable<string?> _this, TProjected defaultValue, LifetimeScope? scope) where TProjected : struct, Enum
    {
        return _this.Project(s => Enum.TryParse(s, out TProjected selected) ? selected : defaultValue, scope);
    }
    public static StateObservable<TSelected> Bind<TOriginal, TSelected>(this StateObservable<TOriginal> _this, Func<TOriginal, StateObservable<TSelected>?> selector, LifetimeScope? scope)
    {
        BindClosure<TOriginal, TSelected> closure = new BindClosure<TOriginal, TSelected>();
        closure.Selector = selector;

        // A null selection seeds the result with default; otherwise the selected observable's
        // current value is read once here.
        StateObservable<TSelected>? o = closure.Selector(_this.Value());
        if (o is null) closure.Result = new ObservableValue<TSelected>(default!, scope);
        else closure.Result = new ObservableValue<TSelected>(o.Value(), scope);

        // Later source changes go to the closure, which holds the selector and result, until the
        // scope ends.
        IDisposable subscription = _this.Subscribe(new Action<TOriginal>(closure.OnSourceChanged));
        // With a null scope, the subscription is not disposed here.
        scope?.AddDisposable(subscription);
        return closure.Result;
    }
    public static StateObservable<TSpecific> CastTo<TOriginal, TSpecific>(this StateObservable<TOriginal> _this) where TSpecific : TOriginal
    {
        // Casting the current value eagerly makes a wrong type throw now, at call time.
        _ = (TSpecific)_this.Value()!;
        return _this.Project(a => (TSpecific)a!, null);
    }

    private sealed partial class BindClosure<TOriginal, TSelected>
    {
        public Func<TOriginal, StateObservable<TSelected>?> Selector = null!;
        public ObservableValue<TSelected> Result = null!;
    }
}
