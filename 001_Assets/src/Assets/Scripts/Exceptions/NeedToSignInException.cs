/*
 * Serializable exception telling callers the user must sign in; its constructors only forward
 * message and inner exception.
 */
using System;

namespace Valderix.Exceptions
{
  [Serializable]
  public class NeedToSignInException : Exception
  {
    public NeedToSignInException() { }
    public NeedToSignInException(string message) : base(message: message) { }
    public NeedToSignInException(string message, Exception inner) : base(message: message, innerException: inner) { }
  }
}
