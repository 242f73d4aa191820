namespace FenraNia
{
    public class ReplaceableIn
    {
        /// <summary>The id in a bracketed field ("[2]" gives "2"); isWithBrackets keeps the brackets.</summary>
        public string ParentId(bool isWithBrackets, string strField, char[] brackets)
        {
            return isWithBrackets ? strField : strField.Trim(brackets);
        }
    }
}
