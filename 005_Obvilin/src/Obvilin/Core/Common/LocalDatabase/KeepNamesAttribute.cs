namespace Obvilin.Core.Common.LocalDatabase
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Marks a class or struct whose names are to be kept. Serves no run-time purpose.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal sealed class KeepNamesAttribute : Attribute
  {
    /// <summary>
    /// A marker with no data; having it on a type has no effect when the program runs.
    /// </summary>
    public KeepNamesAttribute()
    {
    }
  }
}
