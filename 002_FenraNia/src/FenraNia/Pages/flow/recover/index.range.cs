using Brasator.Code;

namespace FenraNia.Pages.flow.recover;

public partial class indexModel
{
    /// <summary>The bin has no date range fields of its own to set: OnGet gives its search this month.</summary>
    private void GetDelCheckRange(ClassMng cls)
    {
    }
}
