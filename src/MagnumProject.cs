/*
 * Tracks one modifiable development project for an item or mercenary: which base record it
 * targets, its modification prices and limits, and the modified parameter values as text keyed by
 * parameter id. Records are fetched from the data tables by project type. DefaultRecord uses the
 * plain id, and CustomRecord uses the id with a "_custom" suffix and is cached. InitRecord must
 * run, from the constructor or OnAfterLoad, before any value is read or written, because it fills
 * the pricing fields and the reflected property list that the property helpers search.
 * ApplyModifications writes the stored values into a record, and IsModificationMismatch checks
 * them against the saved count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace MELLAFEN
{
/// <summary>
/// Represents a magnum project that can be modified
/// </summary>
public class MagnumProject : IAfterLoad
{
    /// <summary>
    /// Looked up once and cached in _customRecord. A null result is not cached, so the lookup
    /// repeats on every read until a record exists; an unlisted project type also yields null.
    /// </summary>
    public ConfigTableRecord CustomRecord
    {
        get
        {
            if (_customRecord != null) return _customRecord;
            
            // modified record id must include "_custom" suffix
            string modifiedId = DevelopId + "_custom";
            // Ranged and melee weapons share WeaponRecord, while mercenaries and classes come from
            // their own tables rather than from Items.
            switch (ProjectType)
            {
                case MagnumProjectType.Armor:
                    _customRecord = Data.Items.GetSimpleRecord<ArmorRecord>(modifiedId);
                    break;
                case MagnumProjectType.Helmet:
                    _customRecord = Data.Items.GetSimpleRecord<HelmetRecord>(modifiedId);
                    break;
                case MagnumProjectType.Leggings:
                    _customRecord = Data.Items.GetSimpleRecord<LeggingsRecord>(modifiedId);
                    break;
                case MagnumProjectType.Boots:
                    _customRecord = Data.Items.GetSimpleRecord<BootsRecord>(modifiedId);
                    break;
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                    _customRecord = Data.Items.GetSimpleRecord<WeaponRecord>(modifiedId);
                    break;
                case MagnumProjectType.Mercenary:
                    _customRecord = Data.MercenaryProfiles.GetRecord(modifiedId);
                    break;
                case MagnumProjectType.MercenaryClass:
                    _customRecord = Data.MercenaryClasses.GetRecord(modifiedId);
                    break;
            }

            return _customRecord;
        }
    }

    /// <summary>
    /// Unlike CustomRecord this is not cached: each read queries the data tables again, and an
    /// unlisted type returns null.
    /// </summary>
    public ConfigTableRecord DefaultRecord
    {
        get
        {
            switch (ProjectType)
            {
                case MagnumProjectType.Armor:
                    return Data.Items.GetSimpleRecord<ArmorRecord>(DevelopId);
                case MagnumProjectType.Helmet:
                    return Data.Items.GetSimpleRecord<HelmetRecord>(DevelopId);
                case MagnumProjectType.Leggings:
                    return Data.Items.GetSimpleRecord<LeggingsRecord>(DevelopId);
                case MagnumProjectType.Boots:
                    return Data.Items.GetSimpleRecord<BootsRecord>(DevelopId);
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                    return Data.Items.GetSimpleRecord<WeaponRecord>(DevelopId);
                case MagnumProjectType.Mercenary:
                    return Data.MercenaryProfiles.GetRecord(DevelopId);
                case MagnumProjectType.MercenaryClass:
                    return Data.MercenaryClasses.GetRecord(DevelopId);
            }

            return null;
        }
    }

    [Save] public MagnumProjectType ProjectType;
    [Save] public string            DevelopId;
    [Save] public DateTime          StartTime;
    [Save] public DateTime          FinishTime;
    [Save] public bool              IsInDevelopment;

    /// <summary>
    /// AppliedModifications maps a parameter id to its modified value as text; ApplyValueToRecord
    /// and IsModificationMismatch parse that text according to the parameter type.
    /// </summary>
    [Save] public Dictionary<string, int>    LastDevelopmentPrices = new Dictionary<string, int>( );
    [Save] public Dictionary<string, string> AppliedModifications  = new Dictionary<string, string>( );
    [Save] public Dictionary<string, string> UpcomingModifications = new Dictionary<string, string>( );
    [Save] public List<BasePickupItem>       CachedItems           = new List<BasePickupItem>( );
    [Save] public int                        ModificationsCount;
    [Save] public int                        UpcomingModificationsCount;
    [Save] public int                        ModifyStartPrice;
    /// <summary>
    /// ModifyStep, ModifyLevelLimit and ItemsGrades are not saved; InitRecord recomputes them from
    /// the price tables and receipts on construction and after load.
    /// </summary>
    public     float                         ModifyStep;
    public     int                           ModifyLevelLimit;
    public     Dictionary<string, int>       ItemsGrades;

    /// <summary>
    /// _customRecord caches the CustomRecord lookup; _properties holds the public properties of the
    /// default record's runtime type and is filled by InitRecord.
    /// </summary>
    private ConfigTableRecord       _customRecord;
    private PropertyInfo[]          _properties;

    /// <summary>
    /// Leaves InitRecord to OnAfterLoad, which needs ProjectType and DevelopId to be set first.
    /// </summary>
    public MagnumProject() { }

    public MagnumProject( MagnumProjectType projectType, string developId)
    {
        ProjectType = projectType;
        DevelopId   = developId;
        InitRecord( );
    }

    public void OnAfterLoad() 
    {
        InitRecord( );
    }
    
    /// <summary>
    /// Checks if the modification values do not match the value of the number of modifications made.
    /// </summary>
    public bool IsModificationMismatch()
    {
        // Sums how many steps each applied value lies from the default record's value, then
        // compares the total with ModificationsCount. Example: default 10, value "13" and step 1.5
        // give a delta of 3, and 3 / 1.5 = 2 steps. Parameters missing from the table are skipped,
        // and an unparsable value counts as one step.
        int sum = 0;

        foreach (var modification in AppliedModifications)
        {
            var parameter = Data.MagnumProjectParameters.GetRecord( modification.Key );

            if (parameter == null)
            {
                continue;
            }

            // Parsing with the invariant culture expects a dot as the decimal separator whatever
            // the machine locale.
            if (!float.TryParse(modification.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                sum++;
                continue;
            }

            object defaultValue = GetParameterDefaultValue( parameter );
            float  step         = parameter.Step;

            float delta;
            // For Damage the default is the whole DmgInfo, so the value is measured from minDmg.
            // Text defaults such as talents and perks fall to the default branch and add nothing.
            switch (defaultValue)
            {
                case int intValue:
                    delta = value - intValue;
                    break;
                case float floatValue:
                    delta = value - floatValue;
                    break;
                case DmgInfo dmgInfo:
                    switch (parameter.ParameterType)
                    {
                        case MagnumProjectParameterType.Damage:
                            delta = value - dmgInfo.minDmg;
                            break;
                        case MagnumProjectParameterType.CritDamage:
                            delta = value - dmgInfo.critDmg;
                            break;
                        default:
                            delta = 0f;
                            break;
                    }

                    break;
                default:
                    delta = 0f;
                    break;
            }

            // RoundToInt absorbs float error: a delta of 2.9999 with step 1 still counts as 3. A
            // negative delta subtracts steps.
            sum += UnityEngine.Mathf.RoundToInt(delta / step);
        }

        return ModificationsCount != sum;
    }
    
    /// <summary>
    /// Apply selected modifications to the record.
    /// </summary>
    public void ApplyModifications(ConfigTableRecord record)
    {
        // Writes each applied value into the given record in place through ApplyValueToRecord; ids
        // with no parameter record are skipped.
        foreach ( var modification in AppliedModifications )
        {
            MagnumProjectParameter parameter = Data.MagnumProjectParameters.GetRecord(modification.Key);
            if (parameter == null)
            {
                continue;
            }
            ApplyValueToRecord( record, parameter, modification.Value );
        }
    }

    /// <summary>
    /// Get the current value of the parameter.
    /// </summary>
    public object GetParameterCurrentValue( MagnumProjectParameter projectParameter )
    {
        // Reads the modified record, while GetParameterDefaultValue reads the unmodified one; both
        // share the conversions in GetParameterValue.
        return GetParameterValue( CustomRecord, projectParameter );
    }

    /// <summary>
    /// Get the initialized value of the parameter.
    /// </summary>
    public object GetParameterDefaultValue( MagnumProjectParameter projectParameter )
    {
        return GetParameterValue( DefaultRecord, projectParameter );
    }

    private void InitRecord()
    {
        ConfigTableRecord tempRecord = null; // to init _properties

        // Type-wide defaults come first, and the per-item receipt then overrides ItemsGrades when
        // it lists any grades and ModifyLevelLimit when it is nonzero. Example: a type limit of 5
        // with a receipt limit of 0 keeps 5, while a receipt limit of 8 gives 8.
        var prices = Data.MagnumProjectPrices.Get( ProjectType );
        ItemsGrades     = prices.ItemsGrades;
        ModifyLevelLimit = prices.ModifyLevelLimit;
        switch (ProjectType)
        {
            // Armor, helmets, leggings, boots and weapons all take their start cost and step from
            // the produce receipt with the same id.
            case MagnumProjectType.Armor:
                tempRecord = Data.Items.GetSimpleRecord<ArmorRecord>(DevelopId);
                var devReceipt = Data.ProduceReceipts.Get(DevelopId);
                ModifyStartPrice = devReceipt.ModifyStartCost;
                ModifyStep       = devReceipt.ModifyStep;
                if ( devReceipt.ModifyItemsGrades.Count > 0 )
                {
                    ItemsGrades = devReceipt.ModifyItemsGrades;
                }
                if (devReceipt.ModifyLevelLimit != 0)
                {
                    ModifyLevelLimit = devReceipt.ModifyLevelLimit;
                }
                break;
            case MagnumProjectType.Helmet:
                tempRecord = Data.Items.GetSimpleRecord<HelmetRecord>(DevelopId);
                var devReceipt2 = Data.ProduceReceipts.Get(DevelopId);
                ModifyStartPrice = devReceipt2.ModifyStartCost;
                ModifyStep       = devReceipt2.ModifyStep;
                if ( devReceipt2.ModifyItemsGrades.Count > 0 )
                {
                    ItemsGrades = devReceipt2.ModifyItemsGrades;
                }
                if (devReceipt2.ModifyLevelLimit != 0)
                {
                    ModifyLevelLimit = devReceipt2.ModifyLevelLimit;
                }
                break;
            case MagnumProjectType.Leggings:
                tempRecord = Data.Items.GetSimpleRecord<LeggingsRecord>(DevelopId);
                var devReceipt3 = Data.ProduceReceipts.Get(DevelopId);
                ModifyStartPrice = devReceipt3.ModifyStartCost;
                ModifyStep       = devReceipt3.ModifyStep;
                if ( devReceipt3.ModifyItemsGrades.Count > 0 )
                {
                    ItemsGrades = devReceipt3.ModifyItemsGrades;
                }
                if (devReceipt3.ModifyLevelLimit != 0)
                {
                    ModifyLevelLimit = devReceipt3.ModifyLevelLimit;
                }
                break;
            case MagnumProjectType.Boots:
                tempRecord = Data.Items.GetSimpleRecord<BootsRecord>(DevelopId);
                var devReceipt4 = Data.ProduceReceipts.Get(DevelopId);
                ModifyStartPrice = devReceipt4.ModifyStartCost;
                ModifyStep       = devReceipt4.ModifyStep;
                if ( devReceipt4.ModifyItemsGrades.Count > 0 )
                {
                    ItemsGrades = devReceipt4.ModifyItemsGrades;
                }
                if (devReceipt4.ModifyLevelLimit != 0)
                {
                    ModifyLevelLimit = devReceipt4.ModifyLevelLimit;
                }
                break;
            case MagnumProjectType.RangeWeapon:
            case MagnumProjectType.MeleeWeapon:
                tempRecord = Data.Items.GetSimpleRecord<WeaponRecord>(DevelopId);
                var devReceipt5 = Data.ProduceReceipts.Get(DevelopId);
                ModifyStartPrice = devReceipt5.ModifyStartCost;
                ModifyStep       = devReceipt5.ModifyStep;
                if ( devReceipt5.ModifyItemsGrades.Count > 0 )
                {
                    ItemsGrades = devReceipt5.ModifyItemsGrades;
                }
                if (devReceipt5.ModifyLevelLimit != 0)
                {
                    ModifyLevelLimit = devReceipt5.ModifyLevelLimit;
                }
                break;
            // Mercenaries take their costs from the profile record itself, which can override only
            // the level limit. Mercenary classes keep both the type limit and the type-wide
            // grades.
            case MagnumProjectType.Mercenary:
                tempRecord = Data.MercenaryProfiles.GetRecord(DevelopId);
                var mercRecord = (MercenaryProfileRecord) tempRecord;
                ModifyStartPrice = mercRecord.ModifyStartCost;
                ModifyStep       = mercRecord.ModifyStep;
                if (mercRecord.ModifyLevelLimit != 0)
                {
                    ModifyLevelLimit = mercRecord.ModifyLevelLimit;
                }
                break;
            case MagnumProjectType.MercenaryClass:
                tempRecord = Data.MercenaryClasses.GetRecord(DevelopId);
                var mercRecord2 = (MercenaryClassRecord) tempRecord;
                ModifyStartPrice = mercRecord2.ModifyStartCost;
                ModifyStep       = mercRecord2.ModifyStep;
                break;
        }

        // Reached when the project type has no case or the id is absent from its table, so
        // construction or load stops here instead of failing later on a property lookup.
        if (tempRecord == null) throw new NotImplementedException("Failed apply modifications to " + DevelopId + ", no suitable records.");

        // Properties come from the default record's runtime type and are reused for CustomRecord
        // and for any record passed to ApplyModifications, so those records are expected to share
        // that type.
        _properties = tempRecord.GetType().GetProperties();
    }
    
    /// <summary>
    /// Converts a stored record field to the value shown for a parameter. Weapon accuracy and
    /// scatter add the base of the first fire mode, resists go through GetResist by damage type,
    /// and crit damage and perk slots pick one part of a compound field. Anything else is returned
    /// as the raw property.
    /// </summary>
    private object GetParameterValue( ConfigTableRecord record, MagnumProjectParameter projectParameter )
    {
        switch ( projectParameter.ParameterType )
        {
            case MagnumProjectParameterType.WeaponAccuracy:
            {
                WeaponRecord weaponRecord            = (WeaponRecord) record;
                var          fireModeRecord          = Data.Firemodes.GetRecord(weaponRecord.Firemodes[0]);
                var          defaultAmmoRecord       = Data.Items.GetSimpleRecord<AmmoRecord>(weaponRecord.DefaultAmmoId);
                var          currentAmmoRecord = ItemInteractionSystem.HasOverrideAmmo(weaponRecord)
                    ? Data.Items.GetSimpleRecord<AmmoRecord>( weaponRecord.OverrideAmmo[ 0 ] )
                    : defaultAmmoRecord;
                // Shown accuracy is (fire mode accuracy + weapon bonus) times the ammo multiplier,
                // and override ammo, when present, replaces the default ammo. Example: 50 + 10
                // with a multiplier of 1.2 gives 72.
                return ( fireModeRecord.Accuracy + (float) GetPropertyValue( record, projectParameter.ParameterName ) ) *
                       currentAmmoRecord.AccuracyMult;
            }
            case MagnumProjectParameterType.WeaponScatterAngle:
            {
                WeaponRecord weaponRecord = (WeaponRecord) record;
                var          fireModeRecord          = Data.Firemodes.GetRecord(weaponRecord.Firemodes[0]);
                return (float) fireModeRecord.ScatterAngle + (float) GetPropertyValue( record, projectParameter.ParameterName );
            }
            case MagnumProjectParameterType.CritDamage:
                return ( (DmgInfo) GetPropertyValue( record, projectParameter.ParameterName ) ).critDmg;
            case MagnumProjectParameterType.ResistBlunt:
                // Resist parameters ignore ParameterName and read the record's resist by a fixed
                // damage-type key.
                return ( (ResistRecord) record ).GetResist( "blunt" );
            case MagnumProjectParameterType.ResistBeam:
                return ( (ResistRecord) record ).GetResist( "beam" );
            case MagnumProjectParameterType.ResistCold:
                return ( (ResistRecord) record ).GetResist( "cold" );
            case MagnumProjectParameterType.ResistFire:
                return ( (ResistRecord) record ).GetResist( "fire" );
            case MagnumProjectParameterType.ResistLacer:
                return ( (ResistRecord) record ).GetResist( "lacer" );
            case MagnumProjectParameterType.ResistPierce:
                return ( (ResistRecord) record ).GetResist( "pierce" );
            case MagnumProjectParameterType.ResistPoison:
                return ( (ResistRecord) record ).GetResist( "poison" );
            case MagnumProjectParameterType.ResistShock:
                return (( ResistRecord ) record).GetResist( "shock" );
            case MagnumProjectParameterType.Talent:
                return (string) GetPropertyValue( record, projectParameter.ParameterName );
            case MagnumProjectParameterType.Perk0:
                // Perk slots index the list directly, so the list must hold at least that many
                // entries.
                return ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 0 ];
            case MagnumProjectParameterType.Perk1:
                return ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 1 ];
            case MagnumProjectParameterType.Perk2:
                return ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 2 ];
            case MagnumProjectParameterType.Perk3:
                return ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 3 ];
            case MagnumProjectParameterType.Perk4:
                return ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 4 ];
            case MagnumProjectParameterType.Perk5:
                return ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 5 ];
            default:
                return GetPropertyValue( record, projectParameter.ParameterName );
        }
    }
    
    /// <summary>
    /// Inverse of GetParameterValue: parses the text and converts it back to the form the record
    /// stores before writing it. Unlisted parameter types are ignored.
    /// </summary>
    private void ApplyValueToRecord( ConfigTableRecord record, MagnumProjectParameter projectParameter, string value )
    {
        switch ( projectParameter.ParameterType )
        {
            // Integer and Float write the parsed number straight to the named property, so the
            // property must be int or float for reflection's SetValue to accept it.
            case MagnumProjectParameterType.Integer:
                SetPropertyValue( record, projectParameter.ParameterName, ParseHelper.ParseInt( value ) );
                break;
            case MagnumProjectParameterType.Float:
                SetPropertyValue( record, projectParameter.ParameterName, ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.WeaponAccuracy:
            {
                WeaponRecord weaponRecord = (WeaponRecord) record;
                var          fireModeRecord = Data.Firemodes.GetRecord(weaponRecord.Firemodes[ 0 ]);

                AmmoRecord defaultAmmoRecord = Data.Items.GetSimpleRecord<AmmoRecord>( weaponRecord.DefaultAmmoId );
                AmmoRecord currentAmmoRecord = ItemInteractionSystem.HasOverrideAmmo(weaponRecord)
                    ? Data.Items.GetSimpleRecord<AmmoRecord>( weaponRecord.OverrideAmmo[ 0 ] )
                    : defaultAmmoRecord;

                // Undoes the accuracy formula: 72 divided by a multiplier of 1.2 is 60, and
                // subtracting fire mode accuracy 50 stores a weapon bonus of 10.
                float actualValue = ParseHelper.ParseFloat( value ) / currentAmmoRecord.AccuracyMult - fireModeRecord.Accuracy;

                SetPropertyValue( record, projectParameter.ParameterName, actualValue );
                break;
            }
            case MagnumProjectParameterType.WeaponScatterAngle:
            {
                WeaponRecord weaponRecord = (WeaponRecord) record;
                var          fireModeRecord = Data.Firemodes.GetRecord(weaponRecord.Firemodes[ 0 ]);
                // Stores only the part above the fire mode's scatter angle: a value of 7 with a
                // base of 5 stores 2.
                float actualValue = ParseHelper.ParseFloat( value ) - fireModeRecord.ScatterAngle;
                SetPropertyValue( record, projectParameter.ParameterName, actualValue );
                break;
            }
            case MagnumProjectParameterType.Damage:
                // The spread between min and max is kept, so min 10 and max 15 set to 12 becomes
                // 12 to 17. The edited DmgInfo is then set back on the property.
                var minDamage = (DmgInfo) GetPropertyValue( record, projectParameter.ParameterName );
                int delta     = minDamage.maxDmg - minDamage.minDmg;
                int val       = ParseHelper.ParseInt( value );
                
                minDamage.minDmg = val;
                minDamage.maxDmg = val + delta;
                SetPropertyValue( record, projectParameter.ParameterName, minDamage );
                break;
            case MagnumProjectParameterType.CritDamage:
                // Only critDmg changes; min and max damage stay as they were.
                var damage = (DmgInfo) GetPropertyValue( record, projectParameter.ParameterName );
                damage.critDmg = ParseHelper.ParseFloat( value );
                SetPropertyValue( record, projectParameter.ParameterName, damage );
                break;
            case MagnumProjectParameterType.ResistBeam:
                ( (ResistRecord) record ).SetResist( "beam", ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.ResistBlunt:
                ( (ResistRecord) record ).SetResist( "blunt", ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.ResistCold:
                ( (ResistRecord) record ).SetResist( "cold", ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.ResistFire:
                ( (ResistRecord) record ).SetResist( "fire", ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.ResistLacer:
                ( (ResistRecord) record ).SetResist( "lacer", ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.ResistPierce:
                ( (ResistRecord) record ).SetResist( "pierce", ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.ResistPoison:
                ( (ResistRecord) record ).SetResist( "poison", ParseHelper.ParseFloat( value ) );
                break;
            case MagnumProjectParameterType.ResistShock:
                (( ResistRecord ) record).SetResist("shock", ParseHelper.ParseFloat( value ) );
                break;
            // Talent text is stored as given, with no parsing.
            case MagnumProjectParameterType.Talent:
                SetPropertyValue( record, projectParameter.ParameterName, value );
                break;
            case MagnumProjectParameterType.Perk0:
                ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 0 ] = value;
                break;
            case MagnumProjectParameterType.Perk1:
                ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 1 ] = value;
                break;
            case MagnumProjectParameterType.Perk2:
                ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 2 ] = value;
                break;
            case MagnumProjectParameterType.Perk3:
                ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 3 ] = value;
                break;
            case MagnumProjectParameterType.Perk4:
                ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 4 ] = value;
                break;
            case MagnumProjectParameterType.Perk5:
                ( (List<string>) GetPropertyValue( record, projectParameter.ParameterName ) )[ 5 ] = value;
                break;
        }
    }
    
    /// <summary>
    /// Linear search by exact, case-sensitive name over _properties; returns null when no property
    /// matches.
    /// </summary>
    private object GetPropertyValue( object obj, string propertyName )
    {
        foreach (var property in _properties)
        {
            if ( property.Name == propertyName )
                return property.GetValue( obj );
        }

        return null;
    }

    /// <summary>
    /// Sets the first property whose name matches; with no match the value is silently dropped.
    /// </summary>
    private void SetPropertyValue( object obj, string propertyName, object value )
    {
        foreach (var property in _properties)
        {
            if ( property.Name == propertyName )
            {
                property.SetValue( obj, value );
                return;
            }
        }
    }
}
}
