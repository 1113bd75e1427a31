using System;

namespace Solvalix.Foundation.Commons.Exceptions
{
    /// <summary>
    /// Raised when a write would store a second row under a key that must be unique.
    /// </summary>
    public class DuplicateKeyException : Exception
    {
        public DuplicateKeyException(string message)
            : base(message)
        {
        }

        public DuplicateKeyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
