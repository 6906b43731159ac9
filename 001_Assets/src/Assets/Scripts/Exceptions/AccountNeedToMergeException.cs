/*
 * Signals an account that needs merging; its constructors just pass an optional message and inner
 * exception to Exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class AccountNeedToMergeException : Exception
  {
    public AccountNeedToMergeException() { }
    public AccountNeedToMergeException(string message) : base(message: message) { }
    public AccountNeedToMergeException(string message, Exception inner) : base(message: message, innerException: inner)
    {
    }
  }
}
