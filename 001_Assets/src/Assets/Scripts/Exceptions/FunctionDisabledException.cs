/*
 * Signals a disabled function; it is marked Serializable and adds no fields beyond message and
 * inner exception.
 */
using System;

namespace Valderix.Exceptions
{
  [Serializable]
  public class FunctionDisabledException : Exception
  {
    public FunctionDisabledException(){}

    public FunctionDisabledException(string message) : base(message: message){}

    public FunctionDisabledException(string message, Exception inner) : base(message: message, inner)
    {
    }
  }
}
