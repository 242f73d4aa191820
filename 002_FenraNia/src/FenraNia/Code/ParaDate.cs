namespace FenraNia.Code
{
    /// <summary>A range of days for a search, both ends included; without dates it does not limit.</summary>
    public class ParaDate
    {
        public DateTime? dteBegin;
        public DateTime? dteEnd;

        public ParaDate()
        {
        }

        public ParaDate(DateTime begin, DateTime end)
        {
            dteBegin = begin.Date;
            dteEnd = end.Date;
        }
    }
}
