/*
 * Department whose only behaviour is its description: empty while inactive, otherwise the
 * standalone label.
 */
namespace MELLAFEN
{
    public class PurgeBrigadeDepartment : MagnumDepartment
    {
        public PurgeBrigadeDepartment()
        {}

        public PurgeBrigadeDepartment(string departmentId) : base(departmentId)
        {}
        
        public override string GetDescription()
        {
            return !IsActiveDepartment() ? string.Empty : Localization.Get("ui.label.standalone");
        }
    }
}
