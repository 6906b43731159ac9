/*
 * Signals a response that is not correct; its constructors only forward message and inner
 * exception unchanged.
 */
using System;

namespace Valderix.Exceptions
{
  public class ResponseNotCorrectException : Exception
  {
    public ResponseNotCorrectException() {}
    public ResponseNotCorrectException(string message) : base(message: message) {}
    public ResponseNotCorrectException(string message, Exception inner) : base(message: message, innerException: inner) {}
  }
}
