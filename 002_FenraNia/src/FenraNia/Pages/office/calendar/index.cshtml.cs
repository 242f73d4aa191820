/*
 * Serves a calendar page and its JSON endpoints. The view loads first, then calls the EventsList
 * and SelectEvent GET handlers and the AddEvent, UpdateEvent and DeleteEvent POST handlers. The
 * bound properties carry one event's form values. The add and update handlers copy those values
 * into an Event, choosing all-day or timed fields by IsAllDay, and pass it to CalendarFunc. Every
 * handler makes its CalendarFunc call inside a TransactionScope that suppresses any ambient
 * transaction, and the write handlers answer with a success flag and a message key.
 */
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using System.Transactions;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.calendar
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        
        /// <summary>
        /// Binds from the query string as well as the form, so SelectEvent, the update post and the
        /// delete post all read the event id from here.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public long longEventId { get; set; }
        
        /// <summary>
        /// Used as the event start only when IsAllDay is true; timed events ignore it.
        /// </summary>
        [BindProperty]
        public string strInitialDate { get; set; }
        
        /// <summary>
        /// An empty posted title binds as an empty string rather than null, so the Trim in the add
        /// and update handlers still works on it.
        /// </summary>
        [BindProperty]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string strEventTitle { get; set; }
        
        [BindProperty]
        public string strStartTime { get; set; }

        [BindProperty]
        public string strEndTime { get; set; }
        
        /// <summary>
        /// Defaults to true, so a post that carries no IsAllDay value is saved as an all-day event
        /// dated by strInitialDate.
        /// </summary>
        [BindProperty]
        public bool IsAllDay { get; set; } = true;

        public void OnGet()
        {
          
        }

        /// <summary>
        /// Passes the culture name that SysPara.MomentCultureName gives for this page to WFElement
        /// and returns the resulting short date pattern string.
        /// </summary>
        public string MomentShortDatePattern()
        {
            return (FenraNia.Web.WFElement.MomentShortDatePattern(FenraNia.Code.SysPara.MomentCultureName(this)));
        }

        public string FormatCulture(string strCulture)
        {
            return (FenraNia.Code.SysPara.FormatCulture(strCulture));
        }

        #region Events

        /// <summary>
        /// Reached by a GET with handler=EventsList, following the Razor Pages OnGet{Handler}
        /// convention; the list is serialized to JSON exactly as returned.
        /// </summary>
        public ActionResult OnGetEventsList()
        {
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                var data = CalendarFunc.GetEventsList();
                return new JsonResult(data);
            }
        }

        public ActionResult OnGetSelectEvent()
        {
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                var data = CalendarFunc.SelectEvent(longEventId);
                return new JsonResult(data);
            }
        }

        /// <summary>
        /// Bound form values become a new Event. Only the success branch calls Complete, and the id
        /// from the out parameter goes back to the client as newEventId.
        /// </summary>
        public ActionResult OnPostAddEvent()
        {
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                var oPara = SysPara.GetClientPara();
                var oEvent = new Event(); 
                
                oEvent.title = strEventTitle.Trim();

                // All-day events get only a start and no end; timed events take both times and
                // ignore strInitialDate.
                if (IsAllDay)
                {
                    oEvent.start = strInitialDate;
                    oEvent.allDay = true;
                }else
                {
                    oEvent.start = strStartTime;
                    oEvent.end = strEndTime;
                    oEvent.allDay = false;
                }

                var data = CalendarFunc.AddEvent(oEvent, out long longNewEventId);

                if (data.IsSuccessful)
                {
                    transactionScope.Complete();
                    // Message values are keys beginning with '#' and are passed to the client as
                    // they stand.
                    return new JsonResult(new { success = true, msg = "#save_success", newEventId = longNewEventId });
                }
                else
                {
                    return new JsonResult(new { success = false, msg = "#failure_occured" });
                }
            }
        }

        /// <summary>
        /// Maps the fields the same way as the add handler, but also passes the existing id from
        /// longEventId and echoes the id from the out parameter as newEventId.
        /// </summary>
        public ActionResult OnPostUpdateEvent()
        {
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                var oPara = SysPara.GetClientPara();
                var oEvent = new Event(); 
                
                oEvent.title = strEventTitle.Trim();

                if (IsAllDay)
                {
                    oEvent.start = strInitialDate;
                    oEvent.allDay = true;
                }else
                {
                    oEvent.start = strStartTime;
                    oEvent.end = strEndTime;
                    oEvent.allDay = false;
                }

                var data = CalendarFunc.UpdateEvent(longEventId, oEvent, out long longNewEventId);

                if (data.IsSuccessful)
                {
                    transactionScope.Complete();
                    return new JsonResult(new { success = true, msg = "#save_success", newEventId = longNewEventId });
                }
                else
                {
                    return new JsonResult(new { success = false, msg = "#failure_occured" });
                }
            }
        }

        /// <summary>
        /// Deletes by the bound longEventId alone; no other form fields are read.
        /// </summary>
        public ActionResult OnPostDeleteEvent()
        {
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                var data = CalendarFunc.DeleteEvent(longEventId);

                if (data.IsSuccessful)
                {
                    transactionScope.Complete();
                    return new JsonResult(new { success = true, msg = "#delete_success" });
                }
                else
                {
                    return new JsonResult(new { success = false, msg = "#failure_occured" });
                }
            }
        }

        #endregion
    }
}
