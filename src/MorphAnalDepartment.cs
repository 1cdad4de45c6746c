/*
 * Department defined only by its constructors; all behaviour comes from MagnumDepartment.
 */
namespace MELLAFEN
{
    public class MorphAnalDepartment : MagnumDepartment
    {
        public MorphAnalDepartment()
        {}

        public MorphAnalDepartment(string departmentId) : base(departmentId)
        {}
    }
}
