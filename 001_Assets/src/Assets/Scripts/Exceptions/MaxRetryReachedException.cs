/*
 * Signals that retries ran out; its constructors only forward message and inner exception to
 * Exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class MaxRetryReachedException : Exception
  {
    public MaxRetryReachedException() { }
    public MaxRetryReachedException(string message) : base(message: message) { }
    public MaxRetryReachedException(string message, Exception inner) : base(message, inner) { }
  }
}
