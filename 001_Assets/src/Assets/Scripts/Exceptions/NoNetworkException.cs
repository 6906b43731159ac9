/*
 * Signals missing network access; its constructors only forward message and inner exception to
 * Exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class NoNetworkException : Exception
  {
    public NoNetworkException() { }
    public NoNetworkException(string message) : base(message: message) { }
    public NoNetworkException(string message, Exception inner) : base(message, inner) { }
  }
}
