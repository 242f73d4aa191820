using System.Text.RegularExpressions;

namespace FenraNia
{
    public static class OfficialDocument
    {
        /// <summary>The distinct user ids of a member field ("[1][2]", "1,2"), as "[1][2]" or, with isRemoveBrackets, "1,2".</summary>
        public static string ProcessMemberField(string strMembers, bool isRemoveBrackets)
        {
            IEnumerable<string> ids = Regex.Matches(strMembers, @"\d+").Select(match => match.Value).Distinct();
            return isRemoveBrackets ? string.Join(",", ids) : string.Concat(ids.Select(id => "[" + id + "]"));
        }
    }
}
