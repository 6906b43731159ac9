/*
 * Signals an incorrect version; its constructors only forward message and inner exception to
 * Exception, adding nothing.
 */
using System;

namespace Valderix.Exceptions
{
  public class VersionNotCorrectException : Exception
  {
    public VersionNotCorrectException() { }
    public VersionNotCorrectException(string message) : base(message: message) { }
    public VersionNotCorrectException(string message, Exception inner) : base(message: message, innerException: inner) { }
  }
}
