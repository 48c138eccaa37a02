using System;

namespace import_questions_c.exception
{
    /// <summary>
    /// Wraps every failure in cutting, converting and uploading; the messages say which step
    /// failed.
    /// </summary>
    class ConvertDocxToHtmlException : ApplicationException
    {
        /// <summary>
        /// Constructor for a exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        public ConvertDocxToHtmlException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor for a inner exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        /// <param name="inner">System.Exception</param>
        public ConvertDocxToHtmlException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
