namespace Brasator.FenraNia.Admin
{
    /// <summary>The server that keeps a group's files. There is one server, this one: its record is the group's.</summary>
    public class SERVER_INFO
    {
        public string GroupId { get; set; }
    }

    public class SERVER_INFO_Manager
    {
        public string GetId_fromCache(string strGroupId)
        {
            return strGroupId;
        }

        public SERVER_INFO GetItem_fromCache(string strId)
        {
            return new SERVER_INFO { GroupId = strId };
        }
    }
}
