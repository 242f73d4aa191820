/*
 * Tells whether text parses as a date and time in the current culture.
 */
namespace FenraNia
{
    public static class CheckString
    {
        public static bool IsDateTime(string strText)
        {
            return DateTime.TryParse(strText, out _);
        }
    }
}
