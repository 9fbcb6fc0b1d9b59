/*
 * Immutable pairing of a value with a timestamp. Each construction draws a new Guid, so two
 * instances with the same value and time still have different ids.
 */
using System;

internal readonly struct TimedValue<T> {
    private readonly Guid id;
    private readonly T value;
    private readonly DateTime timestamp;
    public TimedValue(T value, DateTime timestamp) {
        this.value = value;
        this.timestamp = timestamp;
        id = Guid.NewGuid();
    }
    public Guid GetId() {
        return id;
    }
    public T Value => value;
    public DateTime GetTimestamp() {
        return timestamp;
    }
}
