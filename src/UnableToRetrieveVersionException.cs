/*
 * Signals a failed version-file download, carrying only the network error's message.
 */
using System;

namespace sharpupdater
{
    public class UnableToRetrieveVersionException : Exception
    {
        public UnableToRetrieveVersionException(string message): base(message)
        {
        }
    }
}
