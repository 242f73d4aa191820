using FenraNia.Code;

namespace FenraNia
{
    /// <summary>Teams: each has an owner and members ("[id][id]"); plans are made for a team.</summary>
    public static class Team
    {
        public static long GetTeamCount(string strCondition)
        {
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM Team WHERE 1=1" + strCondition));
        }

        /// <summary>Whether the signed-in user is a member (or, with isOwnerIncluded, the owner) of team intTeamId.</summary>
        public static bool CheckUserJoined(long intTeamId, bool isOwnerIncluded)
        {
            return Convert.ToInt64(SqlDb.Scalar("SELECT COUNT(*) FROM Team WHERE Id = @0 AND (Members LIKE CONCAT('%[', @1, ']%') OR (@2 AND OwnerId = @1))", intTeamId, Global.strLoginUserId, isOwnerIncluded)) > 0;
        }
    }
}
