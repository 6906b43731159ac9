/*
 * Signals an exhausted message quota. The parameterless constructor builds its message by
 * translating the key below through the ServerTranslationManager singleton, so it needs that
 * singleton at construction time.
 */
using System;

namespace Valderix.Exceptions
{
  public class MessageQuotaNotEnoughException : Exception
  {
    public const string ErrMsgTranslationKey = "map.hexinfo_explains.too_many_messages";

    public MessageQuotaNotEnoughException() : base(Singleton<ServerTranslationManager>.Instance.T(key: ErrMsgTranslationKey))
    {
    }

    public MessageQuotaNotEnoughException(string message) : base(message: message) { }

    public MessageQuotaNotEnoughException(string message, Exception inner) : base(message: message, innerException: inner)
    {
    }
  }
}
