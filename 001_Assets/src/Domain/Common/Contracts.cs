/*
 * Throws InvalidOperationException with the given message whenever a required condition is false.
 */
using System;

namespace Domain.Common
{
    public static class Contracts
    {
        public static void Require(bool condition, string message)
        {
            if (!condition) throw new InvalidOperationException(message);
        }
    }
}
