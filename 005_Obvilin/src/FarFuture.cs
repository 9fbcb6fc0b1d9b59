using System;

internal static class FarFuture
{
   /// <summary>
   /// Fixed UTC instant used as a "never expires" marker; being constant, comparisons against it
   /// stay stable.
   /// </summary>
   private static readonly DateTime Date = new DateTime(2500, 1, 1, 0, 0, 0, DateTimeKind.Utc);

   public static DateTime GetFarFutureDate()
      => Date;
}
