using System;

namespace import_questions_c.exception
{
    /// <summary>
    /// Exception for a file upload that fails.
    /// </summary>
    class UploadFileException : ApplicationException
    {
        /// <summary>
        /// Constructor for a exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        public UploadFileException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor for a inner exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        /// <param name="inner">System.Exception</param>
        public UploadFileException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
