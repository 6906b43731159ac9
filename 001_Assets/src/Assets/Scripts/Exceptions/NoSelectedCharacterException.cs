/*
 * Raised when no character is selected; its constructors only forward message and inner exception
 * to Exception.
 */
using System;

namespace Valderix.Exceptions
{
  public class NoSelectedCharacterException : Exception
  {
    public NoSelectedCharacterException() {}
  
    public NoSelectedCharacterException(string message) : base(message){}
  
    public NoSelectedCharacterException(string message, Exception inner) : base(message, inner)
    {
    }
  }
}
