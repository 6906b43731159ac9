/*
 * Signals that the user still needs to supply information; its constructors only forward message
 * and inner exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class UserNeedInfoException : Exception
  {
    public UserNeedInfoException()
    {
    }

    public UserNeedInfoException(string message) : base(message: message)
    {
    }

    public UserNeedInfoException(string message, Exception inner) : base(message, inner)
    {
    }
  }
}
