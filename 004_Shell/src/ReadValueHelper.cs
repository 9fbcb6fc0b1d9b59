/*
 * Reads a struct value from an HTTP response through a supplied delegate and boxes it, treating a
 * designated sentinel as no value. Both fields must be set before ReadValueAsync runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

internal sealed partial class ReadValueHelper
{
    private sealed class ValueReader<T> where T : struct, IEquatable<T>
    {
        internal Func<HttpResponseMessage, Task<T>> read;
        internal T noValue;

        internal async Task<ValueBox<T>> ReadValueAsync(HttpResponseMessage response)
        {
            T result = await read(response);
            // The default comparer uses IEquatable<T>, so with noValue set to 0 a read of 0
            // returns null, while a read of 5 returns a box holding 5.
            if (EqualityComparer<T>.Default.Equals(result, noValue))
            {
                return null;
            }
            return new ValueBox<T>(result);
        }
    }
}
