/*
 * Private async helpers that downcast a reference from a base type to one of its derived types and
 * return the result inside a task.
 */
using System.Threading.Tasks;

public static class AsyncCastHelpers
{
  private static async Task<TFirst> CastToFirstAsync<TBase, TFirst>(TBase value, CastOptions options)
    where TBase : class
    where TFirst : class, TBase
  {
    return value as TFirst;
  }

  private static async Task<TSecond> CastToSecondAsync<TBase, TSecond>(TBase value, CastOptions options)
    where TBase : class
    where TSecond : class, TBase
  {
    return value as TSecond;
  }
}
