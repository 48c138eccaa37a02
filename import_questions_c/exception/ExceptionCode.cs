/*
 * Declares an empty internal class with no members.
 */
namespace import_questions_c.exception
{
    class ExceptionCode
    {
    }
}
