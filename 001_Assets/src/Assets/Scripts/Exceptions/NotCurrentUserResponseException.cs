/*
 * Signals a response that does not belong to the current user; its constructors only forward
 * message and inner exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class NotCurrentUserResponseException : Exception
  {
    public NotCurrentUserResponseException() {}
    public NotCurrentUserResponseException(string message) : base(message: message) {}
    public NotCurrentUserResponseException(string message, Exception inner) : base(message: message, innerException: inner) {}
  }
}
