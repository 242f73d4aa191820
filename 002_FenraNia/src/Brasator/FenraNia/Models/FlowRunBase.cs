/*
 * Declares FlowRunBase, a model class with no members.
 */
namespace Brasator.FenraNia.Models
{
    public class FlowRunBase
    {
    }
}
