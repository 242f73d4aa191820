/*
 * Lists meetings one page at a time. OnGet runs a count query, the paged meeting query, a room
 * read and a schedule read in one batch. It then rewrites each meeting row so that attendee and
 * to_name show names instead of ids, and attaches schedule JSON where schedules exist. The count
 * drives the pager markup built at the end. The other public methods are standalone lookups, each
 * running its own query and returning a ';'-joined name list or JSON.
 */
using System;
using System.Data;
using System.Linq;
using System.Dynamic;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Code;

namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    [Authorize]
    public class indexModel : PageModel
    {    
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    public long TotalItems;
    public int PageSize;
    public string strPager;
    public DataTable dtbMeeting;
    public string strMessage;

    /// <summary>
    /// Zero-based: the query offset below is CurrentPage times the page size, so page 0 is the
    /// first page.
    /// </summary>
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; } = 0;
    /// <summary>
    /// Integer division of the count by cSite.defPageSize, e.g. 25 meetings with a page size of 10
    /// give 2.
    /// </summary>
    public long TotalPages { get => (TotalItems / cSite.defPageSize); }
    public void OnGet()
    {
        cMeetingMgmt objMeeting = new cMeetingMgmt();
        cMeetingRoomMgmt objRoom = new cMeetingRoomMgmt();
        cMeetingScheduleMgmt objSchedule = new cMeetingScheduleMgmt();
        // Orders first by whether room_id is null, then by room id ascending, then by newest
        // start_time first.
        objMeeting.sorting = "room_id IS NULL, room_id ASC, start_time DESC";
        // E.g. page 2 with a page size of 10 gives offset 20 and fetch 10, which is rows 21 to 30.
        objMeeting.offset = CurrentPage * cSite.defPageSize;
        objMeeting.fetch = cSite.defPageSize;
        DataSet dsMeeting = new DataSet() { DataSetName="dsMeeting" };
        DataSet dsUser = new DataSet() { DataSetName = "dsUser" };
        DataSet dsDept = new DataSet() { DataSetName = "dsDept" };
        DataSet dsSchedule = new DataSet() { DataSetName = "dsSchedule" };
        DataSet dsRoom = new DataSet() { DataSetName="dsRoom" };

       
        // Order matters here: the count reader comes first, so its row sits in Tables[0] and the
        // paged meeting rows in Tables[1]. dsSchedule is read later by table name, so this code
        // relies on the batch filling it.
        DataSet totalDataSet = cDB.RunProcSQLMulti(new List<(bool isFunction, dynamic obj, string method, DataSet dsResult)>
        {
            (false, objMeeting, "WithoutAuthReaderCount", dsMeeting),
            (false, objMeeting, "WithoutAuthReader", dsMeeting),
            (false, objRoom, "withReader", dsRoom),
            (false, objSchedule, "withReader", dsSchedule)
        });
        // The count column is parsed as text with int.Parse and then widened into the long
        // TotalItems.
        TotalItems = int.Parse(totalDataSet.Tables[0].Rows[0]["count"].ToString());
        dtbMeeting = totalDataSet.Tables[1];

        // Each meeting row costs two more queries, one for user names and one for department
        // names, and its ids are replaced in place by the joined names.
        foreach(DataRow row in dtbMeeting.Rows)
        {
            // 顯示參與人
            tbm_user_mgmt objUserMgmt = new tbm_user_mgmt();
            objUserMgmt.strUserIds = row["attendee"].ToString();
            dsUser = objUserMgmt.withReader();
            List<string> userNames = new List<string>();
            foreach (DataRow userRow in dsUser.Tables[0].Rows)
            {
            userNames.Add(userRow["name"].ToString());
            }
            var userNamesString = string.Join(";", userNames);
            row["attendee"] = userNamesString;

            // 顯示部門名稱
            tbm_dept_mstr objDeptMgmt = new tbm_dept_mstr();
            objDeptMgmt.strDeptCodes = row["to_content"].ToString();
            dsDept = objDeptMgmt.withReader();
            List<string> deptNames = new List<string>();
            foreach (DataRow deptRow in dsDept.Tables[0].Rows)
            {
            deptNames.Add(deptRow["dept_name"].ToString());
            }
            //連結所有名稱
            var deptNamesString = string.Join(";", deptNames);
            row["to_name"] = deptNamesString;

            // 會議時段
            // 找到父表格的主鍵和關聯列名
            string strPrimaryKeyColumn = "meeting_id";
            string strSubtableName = "tbm_meeting_mgmt_Schedule";
            if(dsSchedule.Tables.Contains(strSubtableName))
            {  
                // The schedule table's extended properties name the filter column. When that name
                // differs from the key column, the filter reads e.g. X=15 for relation name X and
                // meeting 15; otherwise the filter is the bare value.
                string childRelationName = dsSchedule.Tables[strSubtableName].ExtendedProperties["ParentRelationName"].ToString();
                string PrimaryKeyColumn = dsSchedule.Tables[strSubtableName].ExtendedProperties["ParentPrimaryKeyRef"].ToString(); 

                DataView dvwSubtable = new DataView(dsSchedule.Tables[strSubtableName]);
                dvwSubtable.RowFilter = (childRelationName != PrimaryKeyColumn ? childRelationName + "=" : "") + row[strPrimaryKeyColumn];

                // A matching schedule row triggers GetSchedule, which queries this meeting's
                // schedules again and stores the JSON in the schedule column.
                if (dvwSubtable.Count > 0)
                {
                    row["schedule"] = GetSchedule(Convert.ToInt64(row[strPrimaryKeyColumn]));
                }  
            }
        }

        // CurrentPage and TotalPages are cast to int for the pager, which also receives the
        // meetingMgmt.goPage('|page') call text and the site pager style.
        strPager = cWeb.displayJsPager((int)CurrentPage, (int)TotalPages, "meetingMgmt.goPage('|page')", cSite.defPagerStyle);
    }

    /// <summary>
    /// Returns every room as JSON. Having no rooms is treated as an error through the thrown
    /// NullReferenceException.
    /// </summary>
    public ActionResult OnGetSelectRoom()
    {
        string strResult;
        try
        {
        cMeetingRoomMgmt objRoom = new cMeetingRoomMgmt();
     
        DataSet objResult = objRoom.withReader();

        if (objResult.Tables[0].Rows.Count == 0)
            throw new NullReferenceException();

        strResult = cWeb.generateJsonMessage(objResult);
        }
        catch(Exception exc)
        {
        strResult = cWeb.generateErrorJsonMessage(cCommon.getExceptionMessage(exc));
        }

        return Content(strResult, "application/json");
    }
    
    /// <summary>
    /// Each call creates its own reader and runs a fresh query for the given meeting id.
    /// </summary>
    public string GetSchedule(long meetingId)
    {
        cMeetingScheduleMgmt objSchedule = new cMeetingScheduleMgmt();
        objSchedule.meeting_id = meetingId;
        DataSet dsSchedule = objSchedule.withReader();

        return JsonHelper.Encode(dsSchedule);
    }

    /// <summary>
    /// Joins the names for the given user ids with ';', returning an empty string when none match.
    /// </summary>
    public string GetUserNames(string userIds)
    {
        tbm_user_mgmt objUserMgmt = new tbm_user_mgmt();
        objUserMgmt.strUserIds = userIds;
        DataSet dsUser = objUserMgmt.withReader();
        List<string> userNames = new List<string>();
        foreach (DataRow userRow in dsUser.Tables[0].Rows)
        {
        userNames.Add(userRow["name"].ToString());
        }
    
        return string.Join(";", userNames);
    }

    /// <summary>
    /// Joins the names of the rooms returned for roomId with ';'.
    /// </summary>
    public string GetMeetingRoom(int roomId)
    {
        cMeetingRoomMgmt objMeetingRoomMgmt = new cMeetingRoomMgmt();
        objMeetingRoomMgmt.intRoomId = roomId;
        DataSet ds = objMeetingRoomMgmt.withReader();
        List<string> roomNames = new List<string>();
        foreach (DataRow roomRow in ds.Tables[0].Rows)
        {
        roomNames.Add(roomRow["room_name"].ToString());
        }

        return string.Join(";", roomNames);
    }
    
    /// <summary>
    /// Joins the dept_name values for the given codes with ';', returning an empty string when none
    /// match.
    /// </summary>
    public string GetDeptNames(string deptIds)
    {
        tbm_dept_mstr objDeptMgmt = new tbm_dept_mstr();
        objDeptMgmt.strDeptCodes = deptIds;
        DataSet dsDept = objDeptMgmt.withReader();
        List<string> deptNames = new List<string>();
        foreach (DataRow deptRow in dsDept.Tables[0].Rows)
        {
        deptNames.Add(deptRow["dept_name"].ToString());
        }
        //連結所有名稱
        return string.Join(";", deptNames);
    }
    
    }
}
