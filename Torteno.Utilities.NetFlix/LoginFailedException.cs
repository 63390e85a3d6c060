using System;

namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Exception thrown when a login attempt fails.
    /// </summary>
    public class LoginFailedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginFailedException"/> class.
        /// </summary>
        public LoginFailedException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginFailedException"/> class.
        /// </summary>
        /// <param name="email">The email used to login.</param>
        public LoginFailedException(string email)
            : base("NetFlix login for the email \"" + email + "\" failed.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginFailedException"/> class.
        /// </summary>
        /// <param name="email">The email used to login.</param>
        /// <param name="innerException">The inner exception.</param>
        public LoginFailedException(string email, Exception innerException)
            : base("NetFlix login for the email \"" + email + "\" failed.", innerException)
        {
        }
    }
}
