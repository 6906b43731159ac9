/*
 * Singleton whose ReportExceptionError takes an exception and returns without acting on it.
 */
using System;

public class ErrorManager : Singleton<ErrorManager>
{
    public void ReportExceptionError(Exception exception)
    {
    }
}
