/*
 * Signals that an upgrade is required; it carries no data beyond the message and inner exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class ForceUpgradeException : Exception
  {
    public ForceUpgradeException() { }

    public ForceUpgradeException(string message) : base(message: message) { }

    public ForceUpgradeException(string message, Exception inner) : base(message: message, innerException: inner)
    {
    }
  }
}
