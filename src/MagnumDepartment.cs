/*
 * Base for a department tied to one Magnum perk record. Only the record id is saved, and Record
 * and Descriptor are rebuilt from Data.MagnumPerks by the id constructor or by OnAfterLoad.
 * Whether the department is active is asked of the injected MagnumProgression, and subclasses
 * override the virtual members.
 */
namespace MELLAFEN
{
    public class MagnumDepartment : IAfterLoad, IWrapTypeOnSave
    {
        /// <summary>
        /// This is the only saved field, so OnAfterLoad must rebuild Record from it before anything
        /// reads Record.
        /// </summary>
        [Save] private string _departmentId;

        [Inject(false)] protected readonly MagnumProgression _magnumSpaceship;
        [Inject(false)] protected readonly TravelMetadata _travelMetadata;

        public MagnumPerkRecord Record { get; private set; }

        public MagnumPerkDescriptor Descriptor { get; private set; }

        public virtual bool AddToFastAccess => false;
        
        /// <summary>
        /// False while the travel metadata reports being in Bramfatura, regardless of purchase
        /// state.
        /// </summary>
        public virtual bool IsAvailableAtTheMoment => !_travelMetadata.IsInBramfatura;

        public MagnumDepartment()
        {
        }

        public MagnumDepartment(string departmentId)
        {
            _departmentId = departmentId;
            Record = Data.MagnumPerks.GetRecord(departmentId);
            // The as cast leaves Descriptor null when the record's content descriptor is not a
            // MagnumPerkDescriptor.
            Descriptor = Record.ContentDescriptor as MagnumPerkDescriptor;
        }

        public void OnAfterLoad()
        {
            Record = Data.MagnumPerks.GetRecord(_departmentId);
            Descriptor = Record.ContentDescriptor as MagnumPerkDescriptor;
        }

        public virtual void OnPerksUpdated()
        {
        }

        public bool IsActiveDepartment()
        {
            // Active means the perk whose id matches this department's record has been purchased.
            return _magnumSpaceship.IsPerkPurchased(Record.Id);
        }

        public virtual bool IsOnCooldown()
        {
            return false;
        }

        public virtual string GetDescription()
        {
            return string.Empty;
        }
        
        public virtual bool InvokeRequestAction()
        {
            return true;
        }
    }
}
