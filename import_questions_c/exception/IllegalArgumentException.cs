using System;

namespace import_questions_c.exception
{
    /// <summary>
    /// Raised for an argument the caller must not pass.
    /// </summary>
    class IllegalArgumentException : ApplicationException
    {
        /// <summary>
        /// Constructor for a exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        public IllegalArgumentException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor for a inner exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        /// <param name="inner">System.Exception</param>
        public IllegalArgumentException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
