// Stand-in for ReactiveUI.Fody (not served on NuGet). The real package weaves notifying setters into properties
// marked [Reactive]; this stand-in has no weaver, so the attribute only marks them. ToPropertyEx does its work
// at run time: each value of the observable is stored in the get-only property's backing field and announced
// (at once: a deferred subscription would need the woven getter).
// Written from the project's callers.
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Reactive.Linq;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }

    public static class ObservableAsPropertyExtensions
    {
        public static IDisposable ToPropertyEx<TObj, TRet>(this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property, TRet initialValue = default, bool deferSubscription = false)
            where TObj : ReactiveObject
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            var field = typeof(TObj).GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new ArgumentException($"{name} is not an auto property of {typeof(TObj)}");
            return item.StartWith(initialValue).Subscribe(value =>
            {
                field.SetValue(source, value);
                source.RaisePropertyChanged(name);
            });
        }
    }
}
