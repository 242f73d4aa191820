/*
 * Declares FlowToDo, a model class with no members.
 */
namespace Brasator.FenraNia.Models
{
    public class FlowToDo
    {
    }
}
