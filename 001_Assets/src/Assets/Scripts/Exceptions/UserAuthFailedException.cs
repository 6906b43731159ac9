/*
 * Signals failed user authentication; its constructors only forward message and inner exception to
 * Exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class UserAuthFailedException : Exception
  {
    public UserAuthFailedException() {}
    public UserAuthFailedException(string message) : base(message: message) {}
    public UserAuthFailedException(string message, Exception inner) : base(message: message, innerException: inner) {}
  }
}
