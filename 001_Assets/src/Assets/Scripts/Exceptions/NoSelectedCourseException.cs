/*
 * Raised when no course is selected; its constructors only forward message and inner exception to
 * Exception.
 */
using System;
using UnityEngine;

namespace Valderix.Exceptions
{
  public class NoSelectedCourseException : Exception
  {
    public NoSelectedCourseException() {}
  
    public NoSelectedCourseException(string message) : base(message){}
  
    public NoSelectedCourseException(string message, Exception inner) : base(message, inner)
    {
    }
  }
}
