/*
 * Serves the meeting room maintenance page. OnGet only supplies the language dropdown options;
 * everything else goes through JSON handlers that read, add, update and delete rooms through
 * cMeetingRoomMgmt. Each handler copies the bound fields onto a new cMeetingRoomMgmt, calls one
 * method and turns any exception into error JSON, so the client always gets a JSON answer.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Code;

namespace FenraNia.Pages.office.mgmt.meeting.room
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class indexModel : PageModel
    {
        private readonly CommonLocalizationService _localization;
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(CommonLocalizationService localization, Microsoft.Extensions.Localization.IStringLocalizer<indexModel> stringLocalizer)
        {
            _localization = localization;
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound on GET too, so OnGetSelectRoom reads the room id from the query string while the
        /// POST handlers read it from the form.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public int intRoomId { get; set; }

        [BindProperty]
        public string strRoomName { get; set; }

        [BindProperty]
        public int intUsageStatus { get; set; }

        /// <summary>
        /// Capacity and opening hours arrive as text and are parsed to long in the add and update
        /// handlers.
        /// </summary>
        [BindProperty]
        public string strCapacity { get; set; }

        [BindProperty]
        public string strOpeningHours { get; set; }

        [BindProperty]
        public string strCity { get; set; }

        [BindProperty]
        public string strLocation { get; set; }

        [BindProperty]
        public string strEquipmentChecklist { get; set; }

        [BindProperty]
        public string strDescription { get; set; }

        public void OnGet()
        {
            // 設定語系下拉選單（共用元件）
            ViewData["EditCultureOptions"] = _localization.GetCultureOptions();
        }

        public ActionResult OnGetSelectRoom()
        {
            string strResult;
            try
            {
                cMeetingRoomMgmt objRoom = new cMeetingRoomMgmt();
                objRoom.intRoomId = intRoomId;
                DataSet objResult = objRoom.withReader();
                // An empty result throws with the localized Data not found text, which reaches the
                // client inside the error JSON.
                if(objResult.Tables[0].Rows.Count == 0)
                    throw new NullReferenceException(_stringLocalizer["Data not found"]);

                strResult = cWeb.generateJsonMessage(objResult);
            }
            catch(Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(cCommon.getExceptionMessage(exc));
            }

            return Content(strResult, "application/json");
        }

        public ActionResult OnPostAddRoom()
        {
            string strResult;
            try
            {
                cMeetingRoomMgmt objRoom = new cMeetingRoomMgmt();
                objRoom.strRoomName = strRoomName;
                objRoom.intUsageStatus = intUsageStatus;
                
                long lngCapacity;
                long lngOpeningHours;
                // Text that is not a whole number becomes 0, e.g. "12" gives 12, while "twelve" or
                // an empty field gives 0.
                objRoom.lngCapacity = long.TryParse(strCapacity, out lngCapacity) ? lngCapacity : default(long);
                objRoom.lngOpeningHours = long.TryParse(strOpeningHours, out lngOpeningHours) ? lngOpeningHours : default(long);
                
                objRoom.strCity = strCity;
                objRoom.strLocation = strLocation;
                // The equipment list and description are stored as empty strings when they are not
                // posted.
                objRoom.strEquipmentChecklist = strEquipmentChecklist ?? "";
                objRoom.strDescription = strDescription ?? "";
                // The creator id comes from cKey.strLoginUserId. A value that is not an int makes
                // int.Parse throw, and the add is reported as an error.
                objRoom.intCreatedBy = int.Parse(cKey.strLoginUserId);
                
                objRoom.AddRoom();
                strResult = cWeb.generateJsonMessage("Successfully Added");
            }
            catch(Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(cCommon.getExceptionMessage(exc));
            }

            return Content(strResult, "application/json");
        }

        /// <summary>
        /// Uses the same mapping as the add handler, keyed by intRoomId. Location also defaults to
        /// an empty string here, and the current user is stored as publisher instead of creator.
        /// </summary>
        public ActionResult OnPostUpdateRoom()
        {
            string strResult;
            try
            {
                cMeetingRoomMgmt objRoom = new cMeetingRoomMgmt();
                objRoom.intRoomId = intRoomId;
                objRoom.strRoomName = strRoomName;
                objRoom.intUsageStatus = intUsageStatus;
                
                long lngCapacity;
                long lngOpeningHours;
                objRoom.lngCapacity = long.TryParse(strCapacity, out lngCapacity) ? lngCapacity : default(long);
                objRoom.lngOpeningHours = long.TryParse(strOpeningHours, out lngOpeningHours) ? lngOpeningHours : default(long);
                
                objRoom.strCity = strCity;
                objRoom.strLocation = strLocation ?? "";
                objRoom.strEquipmentChecklist = strEquipmentChecklist ?? "";
                objRoom.strDescription = strDescription ?? "";
                objRoom.intPublisherId = int.Parse(cKey.strLoginUserId);
                
                objRoom.EditRoom();
                strResult = cWeb.generateJsonMessage("Successfully Updated");
            }
            catch(Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(cCommon.getExceptionMessage(exc));
            }

            return Content(strResult, "application/json");
        }

        /// <summary>
        /// Deletes the room named by intRoomId and answers with fixed success text unless
        /// DeleteRoom throws.
        /// </summary>
        public ActionResult OnPostDeleteRoom()
        {
            string strResult;
            try
            {
                cMeetingRoomMgmt objRoom = new cMeetingRoomMgmt();
                objRoom.intRoomId = intRoomId;
                objRoom.DeleteRoom();
                strResult = cWeb.generateJsonMessage("Successfully Deleted");
            }
            catch(Exception exc)
            {
                strResult = cWeb.generateErrorJsonMessage(cCommon.getExceptionMessage(exc));
            }

            return Content(strResult, "application/json");
        }
    }
}
