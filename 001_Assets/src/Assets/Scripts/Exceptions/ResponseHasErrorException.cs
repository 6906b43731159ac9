/*
 * Carries an error reported by a server response. Besides the message, it keeps the error code,
 * the response, that response's Data as a string, and optional error parameters. The three
 * standard constructors leave the response and parameters null, so readers must check them before
 * use.
 */
using System.Collections.Generic;
using System;

namespace Valderix.Exceptions
{
  public class ResponseHasErrorException : Exception
  {
    /// <summary>
    /// These fields are initialised at declaration, so ErrorCode and DataString are not null when
    /// one of the standard constructors is used.
    /// </summary>
    private readonly string _errorCode = "";
    private readonly string _data = "";
    public ResponseHasErrorException()
    {
      ServerResponse = null;
      ErrorParams = null;
    }

    public ResponseHasErrorException(string message) : base(message: message)
    {
      ServerResponse = null;
      ErrorParams = null;
    }

    public ResponseHasErrorException(string message, Exception inner) : base(message: message, innerException: inner)
    {
      ServerResponse = null;
      ErrorParams = null;
    }

    public ResponseHasErrorException(string message, string code, ServerResponse serverResponse) : base(message: message)
    {
      ErrorParams = null;
      _errorCode = code;
      ServerResponse = serverResponse;
      // serverResponse must not be null, because its Data is read here. The text is taken once, so
      // DataString does not follow later changes to Data.
      _data = serverResponse.Data.ToString();
    }

    /// <summary>
    /// This is the only constructor that sets ErrorParams; every other one leaves it null.
    /// </summary>
    public ResponseHasErrorException(string message, string code, ServerResponse serverResponse, Dictionary<string, string> errorParams) : base(message: message)
    {
      _errorCode = code;
      ServerResponse = serverResponse;
      _data = serverResponse.Data.ToString();
      ErrorParams = errorParams;
    }

    public string ErrorCode => _errorCode;

    public Dictionary<string, string> ErrorParams { get; private set; }

    public string DataString => _data;

    public ServerResponse ServerResponse { get; private set; }
  }
}
