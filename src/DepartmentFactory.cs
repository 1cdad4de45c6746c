/*
 * Maps a department id string to the MagnumDepartment subclass for it, constructs that object with
 * the same id and passes it to _state.Resolve before returning it.
 */
namespace MELLAFEN
{
    [RegisterInState]
    public class DepartmentFactory
    {
        [InjectState] private readonly State _state;
        
        /// <summary>
        /// The switch compares ids exactly and case-sensitively. An unknown, empty or null id does
        /// not fail but yields a plain MagnumDepartment. Example: "news_department" gives a
        /// NewsDepartment, while "News_Department" gives the base class.
        /// </summary>
        public MagnumDepartment Create(string departmentId)
        {
            MagnumDepartment department;
            switch (departmentId)
            {
                case "news_department":
                    department = new NewsDepartment(departmentId);
                    break;
                case "hyperwave_scanner_department":
                    department = new HyperwaveScannerDepartment(departmentId);
                    break;
                case "proxycorp_department":
                    department = new ProxyCorpDepartment(departmentId);
                    break;
                case "weaponstation_department":
                    department = new WeaponStationDepartment(departmentId);
                    break;
                case "armorstation_department":
                    department = new ArmorStationDepartment(departmentId);
                    break;
                case "augmentstation_department":
                    department = new AugmentStationDepartment(departmentId);
                    break;
                case "prodline_department":
                    department = new ProdlineDepartment(departmentId);
                    break;
                case "purge_brigade_department":
                    department = new PurgeBrigadeDepartment(departmentId);
                    break;
                case "store_constructor_department":
                    department = new StoreConstructorDepartment(departmentId);
                    break;
                case "memdefrag_department":
                    department = new MemoryDefragDepartment(departmentId);
                    break;
                case "morphanal_department":
                    department = new MorphAnalDepartment(departmentId);
                    break;
                case "bramengine_department":
                    department = new BramEngineDepartment(departmentId);
                    break;
                case "genomeeditor_department":
                    department = new GenomeEditorDepartment(departmentId);
                    break;
                case "trainingcenter_department":
                    department = new TrainingCenterDepartment(departmentId);
                    break;
                case "battleexpcond_department":
                    department = new BattleExpCondDepartment(departmentId);
                    break;
                case "autonomcapsule_department":
                    department = new AutonomousCapsuleDepartment(departmentId);
                    break;
                case "cargoshuttle_department":
                    department = new ShuttleCargoDepartment(departmentId);
                    break;
                case "tradeshuttle_department":
                    department = new TradeShuttleDepartment(departmentId);
                    break;
                // The base class still receives the id that was requested.
                default:
                    department = new MagnumDepartment(departmentId);
                    break;
            }
            // Resolve runs once here for every branch, so a new case only has to construct its
            // object and assign it to department.
            _state.Resolve(department);
            return department;
        }
    }
}
