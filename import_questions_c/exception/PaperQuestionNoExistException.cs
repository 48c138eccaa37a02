using System;

namespace import_questions_c.exception
{
    /// <summary>
    /// Thrown when a question expected in the paper tree is missing.
    /// </summary>
    public class PaperQuestionNoExistException : ApplicationException
    {
        /// <summary>
        /// Constructor for a exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        public PaperQuestionNoExistException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor for a inner exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        /// <param name="inner">System.Exception</param>
        public PaperQuestionNoExistException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
