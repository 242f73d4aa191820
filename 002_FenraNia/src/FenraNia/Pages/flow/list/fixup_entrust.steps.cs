using System.Data;
using FenraNia.Data;

namespace FenraNia.Pages.flow.list;

public partial class fixup_entrustModel
{
    /// <summary>The user's latest step is the draft step (the first), and it was handed on.</summary>
    private static bool IsDraftStepForwarded(DataView dvwSteps) =>
        dvwSteps.Count > 0 && Conv.ToInt(dvwSteps[0]["PRCS_ID"]) == 1 && Conv.ToInt(dvwSteps[0]["PRCS_FLAG"]) > 2;

    /// <summary>A free flow (FLOW_MODEL 2) whose steps of the user were all handed on.</summary>
    private static bool IsFreeStepsAllSubmitted(DataView dvwSteps) =>
        dvwSteps.Count > 0 && Conv.ToInt(dvwSteps[0]["FLOW_MODEL"]) == 2 && dvwSteps.Cast<DataRowView>().All(row => Conv.ToInt(row["PRCS_FLAG"]) > 2);
}
