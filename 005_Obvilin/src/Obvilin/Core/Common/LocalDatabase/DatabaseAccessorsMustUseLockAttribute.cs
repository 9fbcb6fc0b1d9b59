namespace Obvilin.Core.Common.LocalDatabase
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  /// <inheritdoc />
  /// <summary>
  /// Indicates that methods of this class are only allowed to run within the same manager-level lock.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal sealed class DatabaseAccessorsMustUseLockAttribute : Attribute
  {
    /// <inheritdoc cref="DatabaseAccessorsMustUseLockAttribute"/>
    public DatabaseAccessorsMustUseLockAttribute(string lockField)
    {
      // Holds only the field's name; nothing here resolves or takes the lock.
      LockField = lockField;
    }
    
    /// <summary>
    /// Name of the lock field to lock, e.g. simply "_m".
    /// </summary>
    public string LockField { get; }
  }
}
