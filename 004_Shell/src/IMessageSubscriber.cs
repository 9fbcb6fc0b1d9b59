/*
 * Observes messages of any subtype of T as an IObservable stream.
 */
using System;

internal interface IMessageSubscriber<T>
{
    IObservable<TMessage> Observe<TMessage>() where TMessage : T;
}
