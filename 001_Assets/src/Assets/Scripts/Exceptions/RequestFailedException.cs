/*
 * Signals a failed request; its constructors only forward message and inner exception to
 * Exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class RequestFailedException : Exception
  {
    public RequestFailedException() {}
    public RequestFailedException(string message) : base(message: message) {}
    public RequestFailedException(string message, Exception inner) : base(message: message, innerException: inner) {}
  }
}
