/*
 * Serializable exception that carries only a message, adding nothing else to Exception.
 */
using System;

namespace Elmerio.BTSyncLib.Exceptions
{
    [Serializable]
    public class InvalidSecretException:Exception
    {
        public InvalidSecretException(string message) :
            base(message)
        { }
    }
}
