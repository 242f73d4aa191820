namespace Brasator.Textbox
{
    /// <summary>An entry of a two-sided list box: a step's number and name.</summary>
    public class ListboxItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
