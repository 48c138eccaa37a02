using System;

namespace import_questions_c.exception
{
    /// <summary>
    /// 图片生成时出现的异常
    /// </summary>
    class GenerateImageException : ApplicationException
    {

        /// <summary>
        /// Constructor for a exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        public GenerateImageException(string message)
            :base(message)
        {

        }

        /// <summary>
        /// Constructor for a inner exception.
        /// </summary>
        /// <param name="message">Dispaly exception message.</param>
        /// <param name="inner">System.Exception</param>
        public GenerateImageException(string message, Exception inner)
            : base(message, inner)
        {

        }

    }
}
