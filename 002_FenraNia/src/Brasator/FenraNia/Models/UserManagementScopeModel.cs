/*
 * Declares UserManagementScopeModel, a model class with no members.
 */
namespace Brasator.FenraNia.Models
{
    public class UserManagementScopeModel
    {
    }
}
