namespace Brasator.FenraNia.Office
{
    /// <summary>A contact group (a DOM_CONTACT_GROUP row) as the page's script gets it.</summary>
    public class ContactGroupData
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }

        /// <summary>The groups of the rows that DbHelperSQL.SQLHelper gives for a page.</summary>
        public List<ContactGroupData> GetObjectList(object result)
        {
            return ((IEnumerable<Dictionary<string, object>>)result).Select(row => new ContactGroupData
            {
                Id = Convert.ToInt64(row["id"]),
                Name = Convert.ToString(row["name"]),
                Notes = Convert.ToString(row["notes"])
            }).ToList();
        }
    }
}
