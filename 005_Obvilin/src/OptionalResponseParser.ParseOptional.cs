/*
 * Wraps a response parser so that a parsed value equal to a chosen empty value becomes null
 * instead of a boxed result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

internal sealed partial class OptionalResponseParser
{
  private static async Task<BoxedValue<T>> ParseOptionalAsync<T>(Func<HttpResponseMessage, Task<T>> parse, T emptyValue, HttpResponseMessage response)
    where T : struct, IEquatable<T>
  {
    T value = await parse(response);
    // For example, with emptyValue 0 a parsed 0 returns null, while a parsed 5 returns a
    // BoxedValue holding 5.
    if (EqualityComparer<T>.Default.Equals(value, emptyValue))
    {
      return null;
    }
    return new BoxedValue<T>(value);
  }
}
