/*
 * Builds a delegate that constructs the given type through its constructor taking three byte
 * arrays, returning the object only when it implements TConstructible.
 */
using System;

public static class ActivatorFactory
{
    internal static Func<ConstructorArgs, object?> CreateInvoker<TEnvelope, TConstructible>(Type type)
        where TEnvelope : EnvelopeBase
        where TConstructible : IConstructible<TEnvelope>
    {
        var constructor = type.GetConstructor(new[] { typeof(byte[]), typeof(byte[]), typeof(byte[]) });
        // The type check runs on every call, so an object of another type comes back as null
        // instead of throwing.
        return args => constructor!.Invoke(new object[] { args.GetFirst(), args.GetSecond(), args.GetThird() }) is TConstructible instance
            ? (object)instance
            : null;
    }
}
