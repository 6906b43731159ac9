/*
 * Serializable exception named for an unsupported QType; its constructors only forward message and
 * inner exception.
 */
using System;

namespace Valderix.Exceptions
{
  [Serializable]
  public class QTypeNotSupportedException : Exception
  {
    public QTypeNotSupportedException() { }
    public QTypeNotSupportedException(string message) : base(message: message) { }
    public QTypeNotSupportedException(string message, Exception inner) : base(message, inner) { }
  }
}
