using System;

namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Exception thrown when a queue operation fails.
    /// </summary>
    public class QueueException : Exception
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueException"/> class.
        /// </summary>
        public QueueException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueException"/> class.
        /// </summary>
        /// <param name="resultCode">The result code of the failed operation.</param>
        public QueueException(int resultCode)
            : base("The operation on the NetFlix queue failed with a result code of " + resultCode.ToString() + ".")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueException"/> class.
        /// </summary>
        /// <param name="resultCode">The result code of the failed operation.</param>
        /// <param name="innerException">The inner exception.</param>
        public QueueException(int resultCode, Exception innerException)
            : base("The operation on the NetFlix queue failed with a result code of " + resultCode.ToString() + ".", innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public QueueException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public QueueException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
