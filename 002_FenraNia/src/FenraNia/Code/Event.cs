namespace FenraNia.Code
{
    /// <summary>A calendar event as the page's calendar script gives it.</summary>
    public class Event
    {
        public string title { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public bool allDay { get; set; }
    }
}
