/*
 * Task exception that pairs a required description with the usual message and inner exception, and
 * exposes IsRethrow and IsShowTip flags through IPagamoTaskException.
 */
using System;

namespace Valderix.Exceptions
{
  /// <summary>
  /// Description is used to distinguish different occasions that should not be confused
  /// </summary>
  public class PagamoTaskException : Exception, IPagamoTaskException
  {
    public PagamoTaskException(string description)
    {
      Description = description;
    }
    public PagamoTaskException(string description, string message) : base(message: message)
    {
      Description = description;
    }

    public PagamoTaskException(string description, string message, Exception inner) : base(message: message, innerException: inner)
    {
      Description = description;
      // When wrapping another task exception, this copies its two flags so the wrapper keeps the
      // inner exception's rethrow and tip choices. Any other inner exception leaves both flags
      // false.
      if(inner is IPagamoTaskException innerTaskException)
      {
        IsRethrow = innerTaskException.IsRethrow;
        IsShowTip = innerTaskException.IsShowTip;
      }
    }

    public string Description { get; }
    public bool IsRethrow { get; set; }
    public bool IsShowTip { get; set; }
  }
}
