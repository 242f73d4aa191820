namespace FenraNia.Code
{
    /// <summary>The paging values that a data table posts: the first row (start) and the number of rows (length).</summary>
    public class DTableService(HttpRequest request)
    {
        public int start = Value(request, "start");
        public int length = Value(request, "length");

        static int Value(HttpRequest request, string strKey)
        {
            int.TryParse(request.HasFormContentType ? request.Form[strKey].ToString() : "", out int value);
            return value;
        }
    }

    /// <summary>A page of rows: a start below 0 is 0, and a length of 0 or less means every row from start on.</summary>
    public class NumberService
    {
        public int intPagerStart;
        public int intPagerLength;

        public NumberService NumberData(int start, int length)
        {
            intPagerStart = Math.Max(start, 0);
            intPagerLength = length > 0 ? length : int.MaxValue - intPagerStart;
            return this;
        }
    }
}
