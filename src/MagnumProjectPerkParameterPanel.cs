/*
 * Lets the player swap a project's perk for one chosen in a selection window. It shows the
 * original perk and, once a different perk is chosen, arrows pointing to the new one. The window's
 * IgnoreIds set is updated so the perk now in place is not offered again. ModificationsCount gives
 * 1 for a perk outside the class's own perk list and -1 for a perk inside it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN {
	public class MagnumProjectPerkParameterPanel : MagnumProjectParameterPanel, ISelectAbilityListener
	{
		[ SerializeField ] MagnumPerkParameterModifyButton _perkButton;
		[ SerializeField ] MagnumPerkParameterModifyButton _nextPerkButton;
		[ SerializeField ] Image _arrows;
        [ SerializeField ] MagnumProjectSelectAbilityWindow _selectAbilityWindow;
		
        string _origPerkId;
		string _nextPerkId;
		public override int ModificationsCount {
			get {
				if (_origPerkId == _nextPerkId) {
					return 0;
				}
				// The project's DevelopId is used as the class record id.
				var classRecord = Data.MercenaryClasses.GetRecord(_project.DevelopId);
				if ( classRecord.PerkIds.Contains( _nextPerkId ) ) {
					return -1;
				}
				else {
					return 1;
				}
			}
		}

		public string OriginalAbility => _origPerkId;

		public override void Initialize( IProjectLayoutBlock layoutBlock, MagnumProject project, int stepBonus, float levelLimit, float overallMult ) {
			base.Initialize( layoutBlock, project, stepBonus, levelLimit, overallMult );
			_origPerkId = ( string )( project.GetParameterCurrentValue( _projectParameter ) );
			_nextPerkId = _origPerkId;
			// Hiding the original from the window means choosing "no change" is not offered at
			// first.
			_selectAbilityWindow.IgnoreIds.Add(_origPerkId);
			_perkButton.Initialize(_origPerkId );
			_arrows.gameObject.SetActive( false );
			_nextPerkButton.gameObject.SetActive( false );
		}

		public override string GetCurrentValue() {
			return _nextPerkId;
		}
		
		public void AbilitySelected(string val ) {
			// Once the limit is reached, no choice is taken at all, including going back to the
			// original.
			if ( IsLimitReached() ) {
				return;
			}
			// A replacement already in place is taken off the ignore list so it can be chosen
			// again; the original is never removed here.
			if ( _origPerkId != _nextPerkId ) {
				_selectAbilityWindow.IgnoreIds.Remove( _nextPerkId );
			}
			_nextPerkId = val;

			// Going back to the original restores the single-button view.
			if ( _nextPerkId == _origPerkId ) {
				_arrows.gameObject.SetActive( false );
				_nextPerkButton.gameObject.SetActive( false );
				_perkButton.Initialize( _origPerkId );
				_selectAbilityWindow.IgnoreIds.Add(_origPerkId);
			}
			else {
				_arrows.gameObject.SetActive( true );
				_nextPerkButton.gameObject.SetActive( true );
				_nextPerkButton.Initialize( _nextPerkId );
				_nextPerkButton.MakeActive();
				_perkButton.MakeInactive();
				_selectAbilityWindow.IgnoreIds.Add(_nextPerkId);
			}

		}
		void Awake() {
			_perkButton.Clicked += PerkButtonOnClicked;
			this._nextPerkButton.Clicked += NextPerkButtonOnClicked;
		}

		void NextPerkButtonOnClicked() {
			// Both buttons open the same window with this panel as listener; the next-perk button
			// also passes true.
			_selectAbilityWindow.Show( this._projectParameter, this, true );
		}

		void PerkButtonOnClicked() {
			_selectAbilityWindow.Show( this._projectParameter, this );
		}

	}
}
