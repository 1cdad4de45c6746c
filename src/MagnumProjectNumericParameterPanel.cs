/*
 * Edits one numeric project parameter with up and down buttons and shows the value in the format
 * its view type asks for. Initialize reads the current and default values and keeps the starting
 * value, so an unchanged value shows green and a changed one yellow. For damage, only the minimum
 * is edited and the max-minus-min spread stays fixed. Each click changes _modsCount, checks the
 * shared limit where needed, and moves the value by the step scaled by the step bonus.
 * RefreshValue then redraws the text and works out which buttons are enabled. A negative step
 * swaps which button counts as a modification.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN {
    public class MagnumProjectNumericParameterPanel : MagnumProjectParameterPanel, IPointerEnterHandler, IPointerExitHandler {
	    [SerializeField]
	    TextMeshProUGUI _value;

	    [SerializeField]
	    Image _background;

	    [SerializeField]
	    Image _icon;

	    [SerializeField]
	    MagnumParameterModifyButton _downButton;

	    [SerializeField]
	    MagnumParameterModifyButton _upButton;
        
        [ SerializeField ] Sprite _normalBgSprite;
        [ SerializeField ] Sprite _lockedBgSprite;

	    bool _createdTooltip;
	    public override int ModificationsCount => _modsCount;

	    /// <summary>
	    /// Net number of steps taken in the step's own direction; steps the other way lower it, and
	    /// it can go below zero.
	    /// </summary>
	    int   _modsCount;
        /// <summary>
        /// Value at initialization, rounded and compared against to decide between the green and
        /// yellow colour.
        /// </summary>
        float _origValue;
        float _defaultValue;
        float _currentValue;
        /// <summary>
        /// Spread of the damage range, kept constant: 10-15 gives 5, so moving the minimum to 12
        /// shows "12-17".
        /// </summary>
        float _dmgDelta;

        public override void Initialize(IProjectLayoutBlock layoutBlock, MagnumProject project, int stepBonus, float levelLimit, float overallMult ) {
            base.Initialize(layoutBlock,project, stepBonus, levelLimit, overallMult);

            // Resetting the count means a re-initialized panel starts with no changes.
            _modsCount = 0;
            MagnumProjectParameterType parameterType = this._projectParameter.ParameterType;
            switch (parameterType)
            {
                case MagnumProjectParameterType.Integer :
                    // For Integer parameters any fraction is dropped before the value is stored as
                    // a float.
                    this._currentValue = (int) project.GetParameterCurrentValue(_projectParameter);
                    this._defaultValue = (int)project.GetParameterDefaultValue( this._projectParameter);
                    this._origValue = this._currentValue;
                    break;
                case MagnumProjectParameterType.Damage:
                    var dmg = (DmgInfo)project.GetParameterCurrentValue( this._projectParameter);
                    var dmgDef = (DmgInfo)project.GetParameterDefaultValue( this._projectParameter);
                    this._currentValue = dmg.minDmg;
                    this._defaultValue = dmgDef.minDmg;
                    this._origValue = this._currentValue;
                    this._dmgDelta = dmg.maxDmg - dmg.minDmg;
                    break;
                // These casts unbox, so the project has to return a boxed float for each of these
                // types.
                case MagnumProjectParameterType.Float:
                case MagnumProjectParameterType.CritDamage:
                case MagnumProjectParameterType.WeaponAccuracy:
                case MagnumProjectParameterType.WeaponScatterAngle:
                case MagnumProjectParameterType.ResistBlunt:
                case MagnumProjectParameterType.ResistPierce:
                case MagnumProjectParameterType.ResistLacer:
                case MagnumProjectParameterType.ResistFire:
                case MagnumProjectParameterType.ResistBeam:
                case MagnumProjectParameterType.ResistShock:
                case MagnumProjectParameterType.ResistPoison:
                case MagnumProjectParameterType.ResistCold:
                    this._currentValue = (float)project.GetParameterCurrentValue( this._projectParameter);
                    this._defaultValue = (float)project.GetParameterDefaultValue( this._projectParameter);
                    this._origValue = this._currentValue;
                    break;
            }
            this.RefreshValue(this._currentValue);
            // This undoes the locked look that InitializeDisabled sets, in case the panel is
            // reused.
            this._background.raycastTarget = true;
            this._background.sprite = _normalBgSprite;
            this._icon.color = Color.white;
            this._icon.sprite = Data.TooltipIcons.GetSpriteByTag(this._iconId);
            this._icon.SetNativeSize();
            this._upButton.gameObject.SetActive(true);
            this._downButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Locked look: no raycasts, a red icon, a "none" label and both buttons hidden.
        /// </summary>
        public override void InitializeDisabled() {
	        _background.raycastTarget = false;
	        _background.sprite        = _lockedBgSprite;
	        _icon.color               = Colors.Red;
	        _icon.sprite              = Data.TooltipIcons.GetSpriteByTag( _iconId );
	        _icon.SetNativeSize();
	        _value.text = Localization.Get( "ui.label.none" );
	        Localization.ActualizeFontAndSize( this._value );
	        _value.color = Colors.LightRed;
	        _upButton.gameObject.SetActive( false );
	        _downButton.gameObject.SetActive( false );
        }

		public override string GetCurrentValue()
        {
	        return ParseHelper.ConvertToString( this._currentValue);
        }
		
        public void OnPointerEnter( PointerEventData eventData )
        {
	        if ( !string.IsNullOrEmpty( this._projectParameter.TooltipTag ) ) {
		        _createdTooltip = true;
		        // Any "{0}" placeholder in the tooltip text is removed rather than filled in.
		        SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip( Localization.Get( this._projectParameter.TooltipTag).Replace("{0}", string.Empty) );
	        }
        }

        public void OnPointerExit( PointerEventData eventData )
        {
	        if ( this._createdTooltip ) {
		        SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
	        }
	        this._createdTooltip = false;
        }
        
        void Awake() {
	        // Subscribing once in Awake keeps repeated Initialize calls from adding the handlers
	        // again.
	        this._downButton.Button.OnClick += new Action<CommonButton , int>(this.DownButtonOnClick);
	        this._upButton.Button.OnClick += new Action<CommonButton , int>(this.UpButtonOnClick);
        }

        void RefreshValue( float value ) {
	        // Rounding to two decimals, on both sides of the comparison below, keeps float noise
	        // such as 1.0000001 against 1 from showing as a change.
	        this._currentValue = (float) Math.Round(value, 2);

	        var param = this._projectParameter;
	        // Only the displayed and compared value is clamped; _currentValue keeps the unclamped
	        // rounded value.
	        float num = this.Clamp(this._currentValue);
	        var isUnmodified =
	        System.Math.Abs( num - ( float )System.Math.Round( ( double )this._origValue , 2 ) ) < Mathf.Epsilon;

	        // The damage limit applies to the maximum, so the minimum's ceiling is MaxValue minus
	        // the spread: MaxValue 20 with a spread of 5 caps the minimum at 15.
	        float maxValue = param.MaxValue;
	        if (param.ParameterType == MagnumProjectParameterType.Damage) {
		        maxValue -= _dmgDelta;
	        }
	        var isUpEnabled = param.Step > 0f && _currentValue < maxValue && Math.Abs(_currentValue - maxValue) > Mathf.Epsilon;

	        // With a negative step, going up is only a way back and is enabled only below the
	        // default: with step -0.1 and default 1.0, a value of 0.8 enables it and 1.0 does not.
	        if (param.Step < 0f && num < _defaultValue) {
		        isUpEnabled = true;
	        }

	        var isDownEnabled = param.Step < 0f && _currentValue > param.MinValue && Math.Abs(_currentValue - param.MinValue) > Mathf.Epsilon;

	        // In the same way, with a positive step the down button only lets the value return
	        // toward the default.
	        if (param.Step > 0f && num > _defaultValue) {
		        isDownEnabled = true;
	        }

	        // Fallback text for any view type the switch does not handle.
	        this._value.text = num.ToString();
	        MagnumProjectParameterViewType viewType = param.ViewType;
	        switch (viewType) {
		        case MagnumProjectParameterViewType.Integer :
			        this._value.text = ((int) num).ToString()  ;
			        break;
		        case MagnumProjectParameterViewType.Damage :
			        int num3 = ( int ) Mathf.RoundToInt(num);
			        this._value.text = string.Format( "{0}-{1}" , (object) num3 , (object) ( num3 + _dmgDelta) );
			        break;
		        case MagnumProjectParameterViewType.Angle :
			        this._value.text = string.Format( "{0:0.0}°" , (object) num );
			        break;
		        case MagnumProjectParameterViewType.Float0_0 :
			        this._value.text = string.Format( "{0:0.0}" , (object) num );
			        break;
		        case MagnumProjectParameterViewType.Float0_00 :
			        this._value.text = string.Format( "{0:0.00}" , (object) num );
			        break;
		        case MagnumProjectParameterViewType.Percent :
			        this._value.text = FormatHelper.To100Percent( num );
			        break;
	        }

	        this._value.color = isUnmodified ? Colors.Green : Colors.Yellow;
	        Localization.ActualizeFontAndSize( this._value );
	        this._downButton.InitializeDown( !isDownEnabled );
	        this._upButton.InitializeUp( !isUpEnabled );
        }

        float Clamp(float val) {
	        if ( this._projectParameter.ParameterType == MagnumProjectParameterType.Damage ) {
		        return Mathf.Clamp( val, this._projectParameter.MinValue , this._projectParameter.MaxValue - _dmgDelta );
	        }
	        return Mathf.Clamp( val, this._projectParameter.MinValue , this._projectParameter.MaxValue );
        }

        void UpButtonOnClick( CommonButton obj , int clickCount ) {
	        // Moving against a negative step lowers the count, so no limit check is made.
	        if ( _projectParameter.Step < 0f ) {
		        _modsCount--;
	        }
	        else {
		        if ( this.IsLimitReached() ) {
			        return;
		        }

		        _modsCount++;
	        }

	        // Abs makes the button, not the sign of the step, set the direction: a step of 0.5
	        // with a step bonus of 1 moves the value up by 1.0.
	        this.RefreshValue( _currentValue + Mathf.Abs( _projectParameter.Step * ( ( float )_stepBonus + 1 ) ) );
        }

        void DownButtonOnClick( CommonButton obj , int clickCount ) {
	        if ( this._projectParameter.Step < 0f ) {
		        if ( this.IsLimitReached() ) {
			        return;
		        }
		        _modsCount++;
	        }
	        else {
		        _modsCount--;
	        }

	        this.RefreshValue( this._currentValue - Mathf.Abs( this._projectParameter.Step * ( ( float ) _stepBonus + 1 ) ) );
        }

        void OnDisable() {
	        // Disabling the object sends no pointer exit, so any tooltip still open is closed
	        // here.
	        this.OnPointerExit( null );
        }
    }
}
