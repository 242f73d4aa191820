/*
 * Tells whether text parses as a 64-bit integer, rejecting null and out-of-range values.
 */
namespace FenraNia
{
    public static class CheckNumber
    {
        public static bool IsInt64(string strText)
        {
            return long.TryParse(strText, out _);
        }
    }
}
