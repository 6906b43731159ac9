/*
 * Marks an email that needs resetting; its constructors only forward message and inner exception
 * to Exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class EmailNeedReset : Exception
  {
    public EmailNeedReset() { }
    public EmailNeedReset(string message) : base(message: message) { }
    public EmailNeedReset(string message, Exception inner) : base(message: message, innerException: inner) { }
  }
}
