/*
 * Department with no behaviour beyond its two constructors; everything else comes from
 * MagnumDepartment.
 */
namespace MELLAFEN
{
    public class AugmentStationDepartment : MagnumDepartment
    {
        public AugmentStationDepartment()
        {}

        public AugmentStationDepartment(string departmentId) : base(departmentId)
        {}
    }
}
