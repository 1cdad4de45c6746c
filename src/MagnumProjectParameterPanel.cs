/*
 * Base class for one editable project parameter. Initialize looks up the parameter record by its
 * serialized id and stores the layout block, project, step bonus, limit percent and multiplier for
 * the subclasses. IsLimitReached adds the project's stored modifications to the block's net count
 * and compares the total with the project's limit raised by a percentage.
 */
using UnityEngine;

namespace MELLAFEN{
    public abstract class MagnumProjectParameterPanel : MonoBehaviour
    {
        [ SerializeField ] protected string _parameterId;
        [ SerializeField ] protected string _iconId;

        /// <summary>
        /// The base returns 0; subclasses supply their own count.
        /// </summary>
        public virtual int ModificationsCount { get; }

        public MagnumProjectParameter ProjectParameter => this._projectParameter;

        protected IProjectLayoutBlock _layoutBlock;
        protected MagnumProject _project;
        protected MagnumProjectParameter _projectParameter;
        protected int _stepBonus;
        protected float _overallMult;
        protected float _levelLimitPercent;

        public virtual void Initialize( IProjectLayoutBlock layoutBlock, MagnumProject project, int stepBonus, float levelLimit, float overallMult ) {
	        this._layoutBlock = layoutBlock;
            this._project   = project;
            this._projectParameter = Data.MagnumProjectParameters.GetRecord( this._parameterId );
            this._stepBonus     = stepBonus;
            this._levelLimitPercent = levelLimit;
            this._overallMult = overallMult;
        }

        public virtual void InitializeDisabled() {
        }

        public virtual string GetCurrentValue() {
	        return null;
        }
        
        protected bool IsLimitReached() {
	        // Example: a limit of 10 with a percent of 0.3 gives an extra 3 and a cap of 13, so 5
	        // stored modifications plus a block net of 8 reaches it.
	        var percentLimit = Mathf.RoundToInt( _project.ModifyLevelLimit * this._levelLimitPercent );
	        var currGlobalMods = _layoutBlock.PositiveModificationsCount + _layoutBlock.NegativeModificationsCount;
	        // The test is for equality, so it reports true only when the total is exactly at the
	        // cap.
	        if ( _project.ModificationsCount + currGlobalMods == _project.ModifyLevelLimit + percentLimit ) {
		        return true;
	        }

	        return false;
        }
    }
}
