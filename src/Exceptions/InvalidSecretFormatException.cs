/*
 * Another message-only serializable exception, built the same way as InvalidSecretException.
 */
using System;

namespace Elmerio.BTSyncLib.Exceptions
{
    [Serializable]
    public class InvalidSecretFormatException:Exception
    {
        public InvalidSecretFormatException(string message) :
            base(message)
        { }
    }
}
