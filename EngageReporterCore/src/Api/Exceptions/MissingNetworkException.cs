using System;

namespace Engage.Core.Api.Exceptions
{
    /// <summary>
    /// Thrown when a call needs the internet and the device has no access to it.
    /// </summary>
    public class MissingNetworkException : Exception
    {
        public MissingNetworkException(string message) : base(message)
        {
        }
    }
}
