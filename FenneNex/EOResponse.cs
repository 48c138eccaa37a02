/*
 * Plain data pair of an integer Status and a string Content.
 */
namespace FenneNex
{
    public class EOResponse
    {
        public int Status { get; set; }
        public string Content { get; set; }
    }
}
