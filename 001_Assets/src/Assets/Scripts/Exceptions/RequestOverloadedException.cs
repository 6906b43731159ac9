/*
 * Signals an overloaded request; its constructors only forward message and inner exception to
 * Exception, adding nothing else.
 */
using System;

namespace Valderix.Exceptions
{
  public class RequestOverloadedException : Exception
  {
    public RequestOverloadedException() {}
    public RequestOverloadedException(string message) : base(message: message) {}
    public RequestOverloadedException(string message, Exception inner) : base(message: message, innerException: inner) {}
  }
}
