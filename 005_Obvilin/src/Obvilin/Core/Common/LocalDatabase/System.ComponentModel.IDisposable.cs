/*
 * Contracts for values that expose a long id or report their byte size.
 */
using Microsoft.Data.Sqlite;

namespace Obvilin.Core.Common.LocalDatabase
{
  internal interface IValuesWithID
  {
    long id { get; }
  }

  interface IValuesType
  {
    int MeasureBytes();
  }
}
