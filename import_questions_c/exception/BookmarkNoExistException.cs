using System;

namespace import_questions_c.exception
{
    /// <summary>
    /// Thrown when a bookmark expected for a question part is not found.
    /// </summary>
    public class BookmarkNoExistException : ApplicationException
    {
        /// <summary>
        /// Constructor for a exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        public BookmarkNoExistException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor for a inner exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        /// <param name="inner">System.Exception</param>
        public BookmarkNoExistException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
