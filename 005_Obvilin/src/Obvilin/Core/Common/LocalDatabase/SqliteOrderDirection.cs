/*
 * Sort directions for SQLite queries: ascending or descending.
 */
namespace Obvilin.Core.Common.LocalDatabase
{
  public enum SqliteOrderDirection
  {
    Ascending,
    Descending,
  }
}
