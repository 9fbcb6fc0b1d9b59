/*
 * Comparison operators a database condition can use: equality, inequality, four orderings, and an
 * IN clause over several values.
 */
using Microsoft.Extensions.Logging;
using Sodium;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Reactive.Concurrency;
using System.Security;
using System.Net.Sockets;

namespace Obvilin.Core.Common.LocalDatabase
{
  public enum ConditionValueOperator
  {
    Equals,
    NotEquals,
    LessThan,
    LessThanOrEquals,
    GreaterThan,
    GreaterThanOrEquals,
    InClause,
  }
}
