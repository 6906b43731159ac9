/*
 * Signals that there are no lands; as an IPagamoTaskException it carries settable IsRethrow and
 * IsShowTip flags, both false until set.
 */
using System;

namespace Valderix.Exceptions
{
  public class NoLandsException : Exception, IPagamoTaskException
  {
    public NoLandsException() { }
    public NoLandsException(string message) : base(message: message) { }
    public NoLandsException(string message, Exception inner) : base(message, inner) { }

    public bool IsRethrow { get; set; }
    public bool IsShowTip { get; set; }
  }
}
