/*
 * Base class for one section of a project layout. It gathers every parameter panel among its
 * children, initializes each one with the shared project settings, and sums their modification
 * counts. The parameter panels read those sums back through IProjectLayoutBlock when they check
 * the shared modification limit. The counts therefore mean nothing until Initialize has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN{
    public abstract class MagnumProjectLayoutBlock : MonoBehaviour, IProjectLayoutBlock
    {
        public virtual MagnumProjectType ProjectType { get; }
        
        public List<MagnumProjectParameterPanel> ParameterPanels { get; } = new List<MagnumProjectParameterPanel>();

        /// <summary>
        /// Subclasses raise this through NotifyReCloneRequested.
        /// </summary>
        public event Action<string> OnReCloneRequested = a => { };

        /// <summary>
        /// Example: panels with counts 2, -1 and 0 give 2 here and -1 in
        /// NegativeModificationsCount, so adding the two gives the net count of 1.
        /// </summary>
        public int PositiveModificationsCount {
            get {
                var mods = 0;
                foreach ( var parameterPanel in ParameterPanels ) {
                    var c = parameterPanel.ModificationsCount;
                    if ( c > 0 ) {
                        mods += c;
                    }
                }

                return mods;
            }
        }

        public int NegativeModificationsCount {
            get {
                var mods = 0;
                foreach ( var parameterPanel in ParameterPanels ) {
                    var c = parameterPanel.ModificationsCount;
                    if ( c < 0 ) {
                        mods += c;
                    }
                }

                return mods;
            }
        }

        public virtual void Initialize( MagnumProject project, Mercenaries mercenaries, int stepBonus, float levelLimitPercent, float overallMult ) {
            // Clearing the list first means a second Initialize call does not add the same panels
            // again.
            ParameterPanels.Clear();
            // With Unity's default arguments this collects only active child panels, so inactive
            // ones are neither initialized nor counted.
            ParameterPanels.AddRange( GetComponentsInChildren<MagnumProjectParameterPanel>() );

            foreach ( var parameterPanel in ParameterPanels ) {
                parameterPanel.Initialize( this, project, stepBonus, levelLimitPercent, overallMult );
            }
        }

        protected void NotifyReCloneRequested( string profileId ) {
            OnReCloneRequested( profileId );
        }
    }
}
