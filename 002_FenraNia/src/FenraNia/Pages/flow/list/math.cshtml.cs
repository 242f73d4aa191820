/*
 * Answers small AJAX calculations as plain text. Each handler reads its values from the query keys
 * par0, par1 and par2. An amount that fails to convert falls back to 0, and a date that fails to
 * convert falls back to DateTime.Now, so a missing parameter is measured against the current time
 * instead of raising an error. The differences themselves are computed by SystemValue.DataBase
 * helpers, and par0 is passed to them without parsing.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using FenraNia.Code;

namespace FenraNia.Pages.flow.list;


[Authorize]
public class mathModel : PageModel
{
    #region OnGet 页面载入
    public void OnGet()
    {
    }
    #endregion

    /// <summary>
    /// Converts par1 to decimal and returns GeneralTool.ChineseNumber of it; non-numeric input
    /// returns the text for 0.
    /// </summary>
    public ActionResult OnGetAmountToRMB()
    {
        decimal MyData;

        try
        {
            MyData = Convert.ToDecimal(Request.Query["par1"]);
        }
        catch
        {
            MyData = 0;
        }

        return Content(GeneralTool.ChineseNumber(MyData));
    }

    /// <summary>
    /// par0 goes to TotalDaysDiff as raw query text; only par1 is parsed here. The hour and minute
    /// handlers below follow the same pattern.
    /// </summary>
    public ActionResult OnGetTotalDaysDiff()
    {
        DateTime Date1;

        try
        {
            Date1 = Convert.ToDateTime(Request.Query["par1"]);
        }
        catch
        {
            Date1 = DateTime.Now;
        }

        return Content(SystemValue.DataBase.TotalDaysDiff(Request.Query["par0"], Date1).ToString());
    }

    public ActionResult OnGetTotalHoursDiff()
    {
        DateTime Date1;

        try
        {
            Date1 = Convert.ToDateTime(Request.Query["par1"]);
        }
        catch
        {
            Date1 = DateTime.Now;
        }

        return Content(SystemValue.DataBase.TotalHoursDiff(Request.Query["par0"], Date1).ToString());
    }

    public ActionResult OnGetTotalMinutesDiff()
    {
        DateTime Date1;

        try
        {
            Date1 = Convert.ToDateTime(Request.Query["par1"]);
        }
        catch
        {
            Date1 = DateTime.Now;
        }

        return Content(SystemValue.DataBase.TotalMinutesDiff(Request.Query["par0"], Date1).ToString());
    }

    /// <summary>
    /// The two dates fall back to Now independently. With both missing, the span is between two Now
    /// readings taken moments apart, so it is about zero.
    /// </summary>
    public ActionResult OnGetDaysOfTimeSpan()
    {
        DateTime Date1, Date2;

        try
        {
            Date1 = Convert.ToDateTime(Request.Query["par1"]);
        }
        catch
        {
            Date1 = DateTime.Now;
        }

        try
        {
            Date2 = Convert.ToDateTime(Request.Query["par2"]);
        }
        catch
        {
            Date2 = DateTime.Now;
        }

        return Content(SystemValue.DataBase.DaysOfTimeSpan(Date1, Date2).ToString());
    }

    public ActionResult OnGetHoursOfTimeSpan()
    {
        DateTime Date1, Date2;

        try
        {
            Date1 = Convert.ToDateTime(Request.Query["par1"]);
        }
        catch
        {
            Date1 = DateTime.Now;
        }

        try
        {
            Date2 = Convert.ToDateTime(Request.Query["par2"]);
        }
        catch
        {
            Date2 = DateTime.Now;
        }

        return Content(SystemValue.DataBase.HoursOfTimeSpan(Date1, Date2).ToString());
    }

    public ActionResult OnGetMinutesOfTimeSpan()
    {
        DateTime Date1, Date2;

        try
        {
            Date1 = Convert.ToDateTime(Request.Query["par1"]);
        }
        catch
        {
            Date1 = DateTime.Now;
        }

        try
        {
            Date2 = Convert.ToDateTime(Request.Query["par2"]);
        }
        catch
        {
            Date2 = DateTime.Now;
        }

        return Content(SystemValue.DataBase.MinutesOfTimeSpan(Date1, Date2).ToString());
    }
}
