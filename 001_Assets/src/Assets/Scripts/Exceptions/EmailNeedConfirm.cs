/*
 * Marks an email that still needs confirming; its constructors only forward message and inner
 * exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class EmailNeedConfirm : Exception
  {
    public EmailNeedConfirm() { }
    public EmailNeedConfirm(string message) : base(message: message) { }
    public EmailNeedConfirm(string message, Exception inner) : base(message: message, innerException: inner) { }
  }
}
