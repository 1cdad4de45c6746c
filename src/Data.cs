/*
 * Builds a static store of game configuration for the whole process. Load first pulls three
 * prebuilt assets through CustomResources, then replaces every collection with a new empty one. It
 * then registers one parser per config table header on a ConfigLoader and runs the loader, so each
 * parsed row lands in its collection through a callback. Descriptor collections reported by the
 * loader are kept by header in Descriptors, and most callbacks attach the descriptor whose key is
 * the record Id. After parsing, difficulty presets get their descriptors, magnum perk children are
 * cached, and each actor's packed mesh is deserialized and timed. Every property is null until
 * Load has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
	/// <summary>
	/// Static registry whose properties all have private setters, assigned only inside Load, so
	/// callers get read access to whatever the most recent Load call built. Calling Load again
	/// swaps in fresh instances, and references a caller kept from before still point at the old
	/// data.
	/// </summary>
	public class Data
	{
		/// <summary>
		/// Filled by the loader's OnDescriptorsLoaded event with one entry per header.
		/// Dictionary.Add throws if the same header is reported twice. Load reads the
		/// difficulty_presets entry from here after parsing.
		/// </summary>
		public static Dictionary<string, DescriptorsCollection> Descriptors { get; private set; }

		/// <summary>
		/// A single settings object rather than a record collection. Load passes this instance to a
		/// vertical-table parser for the global header, so its fields are filled in place.
		/// </summary>
		public static GlobalSettings Global { get; private set; }

		public static ConfigRecordCollection<DifficultySettingsRecord> DifficultySettings { get; private set; }

		/// <summary>
		/// Keyed by the preset keys the multi-column parser reads from difficulty_presets. Each
		/// value's ContentDescriptor is set only after the whole loader has run.
		/// </summary>
		public static Dictionary<string, DifficultyPreset> DifficultyPresets { get; private set; }

		public static Tilesets Tilesets { get; private set; }

		public static ItemPropertyIconSheet TooltipIcons { get; private set; }

		public static BinaryPresetsMap PresetsMap { get; private set; }

		/// <summary>
		/// Receives rows from every table matched by the factiondrop_ registration in Contains
		/// mode, added under the full header.
		/// </summary>
		public static FactionDropCollection FactionDrop { get; private set; }

		/// <summary>
		/// One collection for all item kinds, including ammo, weapons, armor pieces, consumables,
		/// devices and more. Each item is added under its Id, so a lookup by Id does not need to
		/// know which table the item came from.
		/// </summary>
		public static ItemsCollection Items { get; private set; }

		/// <summary>
		/// Records are added under the full units_ header, and the collection was given that same
		/// prefix when Load constructed it.
		/// </summary>
		public static LocationBasedDropCollection<UnitDropRecord> LocationUnitDrop { get; private set; }

		public static ContainerItemDropCollection ContainerItemDrop { get; private set; }

		/// <summary>
		/// Plain list kept in parse order. Each record's descriptor is found by its mission type,
		/// not by an Id.
		/// </summary>
		public static List<ProcMissionRecord> ProcMissions { get; private set; }

		public static List<PrizeByRatingRecord> PrizesByRatings { get; private set; }

		public static List<StartingItemsRecord> StartingItems { get; private set; }

		public static List<AnComDataRewardRecord> AnComDataRewards { get; private set; }

		public static List<WorkbenchReceiptRecord> WorkbenchReceipts { get; private set; }

		public static List<ItemProduceReceipt> ProduceReceipts { get; private set; }

		public static List<ProcMissionObjectiveRecord> ProcMissionObjectives { get; private set; }

		public static List<ProgressionDifficultyRecord> ProgressionDifficulty { get; private set; }

		public static List<MissionDifficultyRecord> MissionDifficulty { get; private set; }

		public static List<PopulationReceipt> PopulationReceipts { get; private set; }

		public static ConfigRecordCollection<ObstacleContainerRecord> ObstacleContainers { get; private set; }

		public static ConfigRecordCollection<ArmorSetRecord> ArmorSets { get; private set; }

		public static ConfigRecordCollection<ActorRecord> Actors { get; private set; }

		public static ConfigRecordCollection<ConfigTableRecord> Portraits { get; private set; }

		public static ConfigRecordCollection<ConfigTableRecord> VoiceBanks { get; private set; }

		public static ConfigRecordCollection<BodyTypeRecord> BodyTypes { get; private set; }

		public static ConfigRecordCollection<MobClassRecord> MobClasses { get; private set; }

		public static ConfigRecordCollection<AiPresetRecord> AiPresets { get; private set; }

		public static ConfigRecordCollection<WoundRecord> Wounds { get; private set; }

		public static ConfigRecordCollection<QmorphosRecord> Qmorphos { get; private set; }

		public static ConfigRecordCollection<ItemTransformationRecord> ItemTransformation { get; private set; }

		public static ConfigRecordCollection<BarterReceipt> BarterReceipts { get; private set; }

		public static ConfigRecordCollection<FireModeRecord> Firemodes { get; private set; }

		public static ConfigRecordCollection<ExplosionRecord> Explosions { get; private set; }

		public static ConfigRecordCollection<ProjectileRecord> Projectiles { get; private set; }

		public static ConfigRecordCollection<PerkRecord> Perks { get; private set; }

		public static ConfigRecordCollection<ItemTraitRecord> ItemTraits { get; private set; }

		public static ConfigRecordCollection<MercenaryClassRecord> MercenaryClasses { get; private set; }

		public static ConfigRecordCollection<MercenaryProfileRecord> MercenaryProfiles { get; private set; }

		public static ConfigRecordCollection<WoundSlotRecord> WoundSlots { get; private set; }

		public static ConfigRecordCollection<WoundSlotTypeRecord> WoundSlotTypes { get; private set; }

		public static ConfigRecordCollection<WoundEffectRecord> WoundEffects { get; private set; }

		public static ConfigRecordCollection<StoryMissionRecord> StoryMissions { get; private set; }

		public static ConfigRecordCollection<SpaceObjectRecord> SpaceObjects { get; private set; }

		public static ConfigRecordCollection<TileTransformationRecord> TileTransformation { get; private set; }

		public static ConfigRecordCollection<FactionRecord> Factions { get; private set; }

		public static ConfigRecordCollection<FactionStrategyRecord> FactionStrategies { get; private set; }

		public static ConfigRecordCollection<FactionQuestlineRecord> FactionQuestlines { get; private set; }

		public static ConfigRecordCollection<AllianceRecord> Alliances { get; private set; }

		public static ConfigRecordCollection<StationRecord> Stations { get; private set; }

		public static ConfigRecordCollection<StationTypeRecord> StationTypes { get; private set; }

		public static ConfigRecordCollection<StationBarterRecord> StationBarter { get; private set; }

		public static ConfigRecordCollection<ProcMissionTemplate> ProcMissionTemplates { get; private set; }

		public static ConfigRecordCollection<ItemExpireRecord> ItemExpire { get; private set; }

		public static ConfigRecordCollection<StatusEffectsRecord> StatusEffects { get; private set; }

		public static ConfigRecordCollection<DamageTypeRecord> DamageTypes { get; private set; }

		public static ConfigRecordCollection<MagnumPerkRecord> MagnumPerks { get; private set; }

		public static ConfigRecordCollection<MagnumProjectParameter> MagnumProjectParameters { get; private set; }

		public static ConfigRecordCollection<GameKeyRecord> Keybinding { get; private set; }

		public static ConfigRecordCollection<MagnumCargoTabRecord> MagnumCargoTabs { get; private set; }

		/// <summary>
		/// Holds mob spawn, item spawn, item despawn and gift event records together, each added
		/// under its Id.
		/// </summary>
		public static EventCollection Events { get; private set; }

		/// <summary>
		/// Keyed by tech level and built with TryAdd. When two rows share a level, the first one
		/// parsed is kept and later ones are dropped without error.
		/// </summary>
		public static Dictionary<int, TechLevelRecord> TechLevels { get; private set; }

		public static List<MagnumProjectPrice> MagnumProjectPrices { get; private set; }

		/// <summary>
		/// Holds one value per parameter. A second row for the same parameter makes Dictionary.Add
		/// throw during loading.
		/// </summary>
		public static Dictionary<MagnumParameter, float> MagnumDefaultValues { get; private set; }

		/// <summary>
		/// Each portrait shortcut looks up a fixed record id in Portraits on every access and casts
		/// its descriptor. The as-cast yields null when the descriptor is not a PortraitDescriptor,
		/// and Portraits itself is null until Load has run.
		/// </summary>
		public static PortraitDescriptor JanePortrait
		{
			get
			{
				return (Portraits.GetRecord("char_jane", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor RaidDailyPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_kilgor", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor FirstPilotPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_corporate1", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor KsiomaraPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_xiomara", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor TezctlanPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_tezctlan", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor EipschwitzPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_eipschwitz_head", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor UrparpPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_urparp", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor IlhutlPortrait
		{
			get
			{
				// The lookup goes by the record id char_venus_baron, not by the property name.
				return (Portraits.GetRecord("char_venus_baron", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor FokermaPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_fokema", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		public static PortraitDescriptor GangtungrPortrait
		{
			get
			{
				return (Portraits.GetRecord("char_gangtungr", true).ContentDescriptor as PortraitDescriptor);
			}
		}

		/// <summary>
		/// Runs the config load in a fixed order: resource assets, empty collections, parser
		/// registration, the loader run, then post-processing that needs complete data. Parser
		/// callbacks read the static properties when they fire, so the collections must exist
		/// before configLoader.Load runs.
		/// </summary>
		public static void Load()
		{
			// These three assets come straight from resources and never pass through the
			// ConfigLoader. Tilesets wraps the descriptor collection stored at this path.
			Data.Tilesets = new Tilesets(CustomResources.Load<DescriptorsCollection>("DescriptorsCollections/tilesets_descriptors"));
			Data.PresetsMap = CustomResources.Load<BinaryPresetsMap>("PresetsMap");
			Data.TooltipIcons = CustomResources.Load<ItemPropertyIconSheet>("TooltipIcons");
			// Every collection is replaced before any parser is registered. Without this, a
			// callback firing during configLoader.Load would hit a null property, or on a second
			// call would add to the previous run's data.
			Data.Descriptors = new Dictionary<string, DescriptorsCollection>();
			Data.Global = new GlobalSettings();
			Data.DifficultySettings = new ConfigRecordCollection<DifficultySettingsRecord>();
			Data.DifficultyPresets = new Dictionary<string, DifficultyPreset>();
			Data.ProgressionDifficulty = new List<ProgressionDifficultyRecord>();
			Data.MissionDifficulty = new List<MissionDifficultyRecord>();
			Data.ObstacleContainers = new ConfigRecordCollection<ObstacleContainerRecord>();
			Data.ArmorSets = new ConfigRecordCollection<ArmorSetRecord>();
			Data.Actors = new ConfigRecordCollection<ActorRecord>();
			Data.Portraits = new ConfigRecordCollection<ConfigTableRecord>();
			Data.VoiceBanks = new ConfigRecordCollection<ConfigTableRecord>();
			Data.BodyTypes = new ConfigRecordCollection<BodyTypeRecord>();
			Data.MobClasses = new ConfigRecordCollection<MobClassRecord>();
			Data.AiPresets = new ConfigRecordCollection<AiPresetRecord>();
			Data.Items = new ItemsCollection();
			Data.Wounds = new ConfigRecordCollection<WoundRecord>();
			Data.Qmorphos = new ConfigRecordCollection<QmorphosRecord>();
			// The units_ prefix given here matches the header filter of the unit drop parser
			// registered further down.
			Data.LocationUnitDrop = new LocationBasedDropCollection<UnitDropRecord>("units_");
			Data.ContainerItemDrop = new ContainerItemDropCollection();
			Data.FactionDrop = new FactionDropCollection();
			Data.ItemTransformation = new ConfigRecordCollection<ItemTransformationRecord>();
			Data.WorkbenchReceipts = new List<WorkbenchReceiptRecord>();
			Data.ProduceReceipts = new List<ItemProduceReceipt>();
			Data.BarterReceipts = new ConfigRecordCollection<BarterReceipt>();
			Data.Firemodes = new ConfigRecordCollection<FireModeRecord>();
			Data.Explosions = new ConfigRecordCollection<ExplosionRecord>();
			Data.Projectiles = new ConfigRecordCollection<ProjectileRecord>();
			Data.Perks = new ConfigRecordCollection<PerkRecord>();
			Data.ItemTraits = new ConfigRecordCollection<ItemTraitRecord>();
			Data.MercenaryClasses = new ConfigRecordCollection<MercenaryClassRecord>();
			Data.MercenaryProfiles = new ConfigRecordCollection<MercenaryProfileRecord>();
			Data.WoundSlots = new ConfigRecordCollection<WoundSlotRecord>();
			Data.WoundSlotTypes = new ConfigRecordCollection<WoundSlotTypeRecord>();
			Data.WoundEffects = new ConfigRecordCollection<WoundEffectRecord>();
			Data.StoryMissions = new ConfigRecordCollection<StoryMissionRecord>();
			Data.SpaceObjects = new ConfigRecordCollection<SpaceObjectRecord>();
			Data.TileTransformation = new ConfigRecordCollection<TileTransformationRecord>();
			Data.Factions = new ConfigRecordCollection<FactionRecord>();
			Data.FactionStrategies = new ConfigRecordCollection<FactionStrategyRecord>();
			Data.FactionQuestlines = new ConfigRecordCollection<FactionQuestlineRecord>();
			Data.Alliances = new ConfigRecordCollection<AllianceRecord>();
			Data.Stations = new ConfigRecordCollection<StationRecord>();
			Data.StationTypes = new ConfigRecordCollection<StationTypeRecord>();
			Data.StationBarter = new ConfigRecordCollection<StationBarterRecord>();
			Data.ProcMissions = new List<ProcMissionRecord>();
			Data.ProcMissionObjectives = new List<ProcMissionObjectiveRecord>();
			Data.ProcMissionTemplates = new ConfigRecordCollection<ProcMissionTemplate>();
			Data.PopulationReceipts = new List<PopulationReceipt>();
			Data.ItemExpire = new ConfigRecordCollection<ItemExpireRecord>();
			Data.StatusEffects = new ConfigRecordCollection<StatusEffectsRecord>();
			Data.DamageTypes = new ConfigRecordCollection<DamageTypeRecord>();
			Data.PrizesByRatings = new List<PrizeByRatingRecord>();
			Data.StartingItems = new List<StartingItemsRecord>();
			Data.AnComDataRewards = new List<AnComDataRewardRecord>();
			Data.MagnumPerks = new ConfigRecordCollection<MagnumPerkRecord>();
			Data.MagnumProjectParameters = new ConfigRecordCollection<MagnumProjectParameter>();
			Data.Keybinding = new ConfigRecordCollection<GameKeyRecord>();
			Data.MagnumCargoTabs = new ConfigRecordCollection<MagnumCargoTabRecord>();
			Data.Events = new EventCollection();
			Data.TechLevels = new Dictionary<int, TechLevelRecord>();
			Data.MagnumProjectPrices = new List<MagnumProjectPrice>();
			Data.MagnumDefaultValues = new Dictionary<MagnumParameter, float>();
			// A single loader instance collects every parser, and nothing is parsed until its Load
			// is called.
			ConfigLoader configLoader = new ConfigLoader();
			// Every descriptor collection the loader reports is stored under its header, so code
			// running after the loader can reach it, as the difficulty preset step does.
			configLoader.OnDescriptorsLoaded += delegate(string header, DescriptorsCollection descriptors)
			{
				Data.Descriptors.Add(header, descriptors);
			};
			// Global is passed as an instance, so this parser populates the object created above
			// rather than producing records.
			configLoader.AddParser(new VertTableParser<GlobalSettings>(Data.Global, "global"));
			// Most table callbacks follow this shape: add the record under its Id, then look up
			// its descriptor by the same Id in descs, the collection the loader hands to this
			// callback.
			configLoader.AddParser(new TableParser<ActorRecord>("actors", delegate(ActorRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Actors.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ConfigTableRecord>("portraits", delegate(ConfigTableRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Portraits.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ConfigTableRecord>("voicebanks", delegate(ConfigTableRecord r, string header, IDescriptorsCollection descs)
			{
				Data.VoiceBanks.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			// This callback, like several others, sets no ContentDescriptor on its records.
			configLoader.AddParser(new TableParser<BodyTypeRecord>("bodytypes", delegate(BodyTypeRecord r, string header, IDescriptorsCollection descs)
			{
				Data.BodyTypes.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<MobClassRecord>("mobclasses", delegate(MobClassRecord r, string header, IDescriptorsCollection descs)
			{
				Data.MobClasses.AddRecord(r.Id, r);
			}));
			// DifficultyPresets is handed over directly, so the parser fills the dictionary
			// itself. Descriptors for its entries are attached only after configLoader.Load.
			configLoader.AddParser(new MultiColVertTableParser<DifficultyPreset>(Data.DifficultyPresets, "difficulty_presets"));
			configLoader.AddParser(new TableParser<DifficultySettingsRecord>("difficulty_settings", delegate(DifficultySettingsRecord r, string header, IDescriptorsCollection descs)
			{
				Data.DifficultySettings.AddRecord(r.Id, r);
			}));
			// List-backed tables keep every row in parse order with no keying, so duplicate rows
			// all stay.
			configLoader.AddParser(new TableParser<ProgressionDifficultyRecord>("progression_difficulty", delegate(ProgressionDifficultyRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ProgressionDifficulty.Add(r);
			}));
			configLoader.AddParser(new TableParser<MissionDifficultyRecord>("mission_difficulty", delegate(MissionDifficultyRecord r, string header, IDescriptorsCollection descs)
			{
				Data.MissionDifficulty.Add(r);
			}));
			configLoader.AddParser(new TableParser<ProcMissionRecord>("procmissions", delegate(ProcMissionRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ProcMissions.Add(r);
				// The descriptor lookup uses ProcMissionType.ToString(), so all records of one
				// mission type share the same descriptor. The as-cast leaves null if the
				// descriptor found is of another type.
				r.ContentDescriptor = (descs.GetDescriptor(r.ProcMissionType.ToString()) as ProcMissionDescriptor);
			}));
			configLoader.AddParser(new TableParser<PrizeByRatingRecord>("prizes_by_rating", delegate(PrizeByRatingRecord r, string header, IDescriptorsCollection descs)
			{
				Data.PrizesByRatings.Add(r);
			}));
			configLoader.AddParser(new TableParser<StartingItemsRecord>("starting_items", delegate(StartingItemsRecord r, string header, IDescriptorsCollection descs)
			{
				Data.StartingItems.Add(r);
			}));
			configLoader.AddParser(new TableParser<AnComDataRewardRecord>("tutorialancomreward", delegate(AnComDataRewardRecord r, string header, IDescriptorsCollection descs)
			{
				Data.AnComDataRewards.Add(r);
			}));
			configLoader.AddParser(new TableParser<DamageTypeRecord>("damagetypes", delegate(DamageTypeRecord r, string header, IDescriptorsCollection descs)
			{
				Data.DamageTypes.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<AiPresetRecord>("ai-presets", delegate(AiPresetRecord r, string header, IDescriptorsCollection descs)
			{
				Data.AiPresets.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<StatusEffectsRecord>("statuseffects", delegate(StatusEffectsRecord r, string header, IDescriptorsCollection descs)
			{
				Data.StatusEffects.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<FactionRecord>("factions", delegate(FactionRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Factions.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<FactionStrategyRecord>("strategies", delegate(FactionStrategyRecord r, string header, IDescriptorsCollection descs)
			{
				Data.FactionStrategies.AddRecord(r.Id, r);
			}));
			// Contains mode lets one registration serve a family of headers. The callback derives
			// the faction from the header before adding the record; for example, header
			// questlines_alpha gives FactionId alpha.
			configLoader.AddParser(new TableParser<FactionQuestlineRecord>("questlines_", TableKeyComparisonMode.Contains, delegate(FactionQuestlineRecord r, string header, IDescriptorsCollection descs)
			{
				string faction = header.Replace("questlines_", string.Empty);
				r.FactionId = faction;
				Data.FactionQuestlines.AddRecord(r.Id, r);
			}));
			// CustomParser passes raw strings instead of typed records. The itemdrop_ prefix is
			// removed from the header (itemdrop_abc becomes abc), and the property name and value
			// are added to ContainerItemDrop under that key.
			configLoader.AddParser(new CustomParser("itemdrop_", delegate(string header, string propertyName, string data)
			{
				string text = header.Replace("itemdrop_", string.Empty);
				Data.ContainerItemDrop.Add(text, propertyName, data);
			}));
			configLoader.AddParser(new TableParser<MercenaryClassRecord>("mercenary_classes", delegate(MercenaryClassRecord r, string header, IDescriptorsCollection descs)
			{
				Data.MercenaryClasses.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<MercenaryProfileRecord>("mercenary_profiles", delegate(MercenaryProfileRecord r, string header, IDescriptorsCollection descs)
			{
				Data.MercenaryProfiles.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<PerkRecord>("perks", delegate(PerkRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Perks.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ItemTraitRecord>("itemtraits", delegate(ItemTraitRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ItemTraits.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<AllianceRecord>("alliances", delegate(AllianceRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Alliances.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ProcMissionTemplate>("procmissiontemplates", delegate(ProcMissionTemplate r, string header, IDescriptorsCollection descs)
			{
				Data.ProcMissionTemplates.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<MagnumCargoTabRecord>("cargotabs", delegate(MagnumCargoTabRecord r, string header, IDescriptorsCollection descs)
			{
				Data.MagnumCargoTabs.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<StationRecord>("stations", delegate(StationRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Stations.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<StationTypeRecord>("stationtypes", delegate(StationTypeRecord r, string header, IDescriptorsCollection descs)
			{
				Data.StationTypes.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<StoryMissionRecord>("storymissions", delegate(StoryMissionRecord r, string header, IDescriptorsCollection descs)
			{
				Data.StoryMissions.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<SpaceObjectRecord>("spaceobjects", delegate(SpaceObjectRecord r, string header, IDescriptorsCollection descs)
			{
				Data.SpaceObjects.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<TileTransformationRecord>("tilesettransformation", delegate(TileTransformationRecord r, string header, IDescriptorsCollection descs)
			{
				Data.TileTransformation.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<ExplosionRecord>("explosions", delegate(ExplosionRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Explosions.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ProjectileRecord>("projectiles", delegate(ProjectileRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Projectiles.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<FireModeRecord>("firemodes", delegate(FireModeRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Firemodes.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ItemExpireRecord>("itemexpire", delegate(ItemExpireRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ItemExpire.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<WoundSlotRecord>("woundslots", delegate(WoundSlotRecord r, string header, IDescriptorsCollection descs)
			{
				Data.WoundSlots.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<WoundSlotTypeRecord>("woundslottypes", delegate(WoundSlotTypeRecord r, string header, IDescriptorsCollection descs)
			{
				Data.WoundSlotTypes.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<WoundEffectRecord>("woundeffects", delegate(WoundEffectRecord r, string header, IDescriptorsCollection descs)
			{
				Data.WoundEffects.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<WoundRecord>("woundtypes", delegate(WoundRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Wounds.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<ItemTransformationRecord>("itemtransformation", delegate(ItemTransformationRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ItemTransformation.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<WorkbenchReceiptRecord>("workbenchreceipts", delegate(WorkbenchReceiptRecord r, string header, IDescriptorsCollection descs)
			{
				Data.WorkbenchReceipts.Add(r);
				r.GenerateId();
			}));
			configLoader.AddParser(new TableParser<ItemProduceReceipt>("itemreceipts", delegate(ItemProduceReceipt r, string header, IDescriptorsCollection descs)
			{
				Data.ProduceReceipts.Add(r);
			}));
			configLoader.AddParser(new TableParser<BarterReceipt>("barter_receipts", delegate(BarterReceipt r, string header, IDescriptorsCollection descs)
			{
				Data.BarterReceipts.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<StationBarterRecord>("station_barter", delegate(StationBarterRecord r, string header, IDescriptorsCollection descs)
			{
				Data.StationBarter.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<QmorphosRecord>("quazimorphosis", delegate(QmorphosRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Qmorphos.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<ProcMissionObjectiveRecord>("missionobjectives", delegate(ProcMissionObjectiveRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ProcMissionObjectives.Add(r);
			}));
			configLoader.AddParser(new TableParser<PopulationReceipt>("population_receipts", delegate(PopulationReceipt r, string header, IDescriptorsCollection descs)
			{
				Data.PopulationReceipts.Add(r);
			}));
			// From here on, item tables of many kinds feed the single Items collection, and each
			// record also gets its descriptor by Id.
			configLoader.AddParser(new TableParser<AmmoRecord>("ammo", delegate(AmmoRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			// Melee weapons share WeaponRecord with ranged ones. This callback forces IsMelee to
			// true and Range to 1, overriding whatever the table row set for those fields.
			configLoader.AddParser(new TableParser<WeaponRecord>("meleeweapons", delegate(WeaponRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.IsMelee = true;
				r.Range = 1;
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			// Ranged weapons keep IsMelee and Range exactly as parsed from their row.
			configLoader.AddParser(new TableParser<WeaponRecord>("rangeweapons", delegate(WeaponRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ConsumableRecord>("consumables", delegate(ConsumableRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<FixationMedicineRecord>("fixation_medicine", delegate(FixationMedicineRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<DeviceRecord>("general_devices", delegate(DeviceRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<PlaceableDeviceRecord>("placeable_devices", delegate(PlaceableDeviceRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<BackpackRecord>("backpacks", delegate(BackpackRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<VestRecord>("vests", delegate(VestRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<HelmetRecord>("helmets", delegate(HelmetRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ArmorRecord>("armors", delegate(ArmorRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<LeggingsRecord>("leggings", delegate(LeggingsRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<BootsRecord>("boots", delegate(BootsRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<RepairRecord>("repairs", delegate(RepairRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<SkullRecord>("skulls", delegate(SkullRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<GrenadeRecord>("grenades", delegate(GrenadeRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ExpGainerRecord>("expgainers", delegate(ExpGainerRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<AugmentationRecord>("augmentations", delegate(AugmentationRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<ImplantRecord>("implants", delegate(ImplantRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<TrashRecord>("trash", delegate(TrashRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<DatadiskRecord>("datadisks", delegate(DatadiskRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Items.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			// Headers matched in Contains mode land here. The full header, prefix included, is the
			// key, unlike the questline and itemdrop callbacks, which strip the prefix.
			configLoader.AddParser(new TableParser<UnitDropRecord>("units_", TableKeyComparisonMode.Contains, delegate(UnitDropRecord r, string header, IDescriptorsCollection descs)
			{
				Data.LocationUnitDrop.AddRecord(header, r);
			}));
			configLoader.AddParser(new TableParser<ObstacleContainerRecord>("containers", delegate(ObstacleContainerRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ObstacleContainers.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<ArmorSetRecord>("armorsets", delegate(ArmorSetRecord r, string header, IDescriptorsCollection descs)
			{
				Data.ArmorSets.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new CustomParser("itemdrop_", delegate(string header, string propertyName, string data)
			{
				string text = header.Replace("itemdrop_", string.Empty);
				Data.ContainerItemDrop.Add(text, propertyName, data);
			}));
			// Follows the unit drop pattern: the full header is used as the key into FactionDrop.
			configLoader.AddParser(new TableParser<ContentDropRecord>("factiondrop_", TableKeyComparisonMode.Contains, delegate(ContentDropRecord r, string header, IDescriptorsCollection descs)
			{
				Data.FactionDrop.AddRecord(header, r);
			}));
			// Equals mode is given explicitly here, so this parser takes only the exact
			// magnum_perks header.
			configLoader.AddParser(new TableParser<MagnumPerkRecord>("magnum_perks", TableKeyComparisonMode.Equals, delegate(MagnumPerkRecord r, string header, IDescriptorsCollection descs)
			{
				Data.MagnumPerks.AddRecord(r.Id, r);
				r.ContentDescriptor = descs.GetDescriptor(r.Id);
			}));
			configLoader.AddParser(new TableParser<MagnumProjectParameter>("magnum_projects_params", delegate(MagnumProjectParameter r, string header, IDescriptorsCollection descs)
			{
				Data.MagnumProjectParameters.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<GameKeyRecord>("keybinding", delegate(GameKeyRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Keybinding.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<MagnumProjectPrice>("magnum_projects_prices", delegate(MagnumProjectPrice r, string header, IDescriptorsCollection descs)
			{
				Data.MagnumProjectPrices.Add(r);
			}));
			// Rows are turned into a parameter-to-value map instead of being stored as records.
			configLoader.AddParser(new TableParser<MagnumDefaultParameterRecord>("magnum_default_params", delegate(MagnumDefaultParameterRecord r, string header, IDescriptorsCollection descs)
			{
				Data.MagnumDefaultValues.Add(r.Parameter, r.Value);
			}));
			// TryAdd ignores a duplicate tech level, so the first row wins. The header parameter
			// of this callback goes unused.
			configLoader.AddParser(new TableParser<TechLevelRecord>("techlevels", delegate(TechLevelRecord r, string s, IDescriptorsCollection descs)
			{
				Data.TechLevels.TryAdd(r.TechLevel, r);
			}));
			// All four event tables go into Events by Id, so lookups by Id see events of every
			// type together.
			configLoader.AddParser(new TableParser<MobSpawnEventRecord>("events_mobspawn", delegate(MobSpawnEventRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Events.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<ItemSpawnEventRecord>("events_itemspawn", delegate(ItemSpawnEventRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Events.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<ItemDespawnEventRecord>("events_itemdespawn", delegate(ItemDespawnEventRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Events.AddRecord(r.Id, r);
			}));
			configLoader.AddParser(new TableParser<GiftEventRecord>("events_gift", delegate(GiftEventRecord r, string header, IDescriptorsCollection descs)
			{
				Data.Events.AddRecord(r.Id, r);
			}));
			// Runs every registered parser. All the callbacks above fire during this call, and
			// every step below depends on it having finished.
			configLoader.Load();
			// Preset descriptors are set here rather than in a callback because they come from
			// Descriptors, which is complete only once the loader is done. The indexer throws
			// KeyNotFoundException if no difficulty_presets collection was reported.
			foreach (KeyValuePair<string, DifficultyPreset> preset in Data.DifficultyPresets)
			{
				preset.Value.ContentDescriptor = Data.Descriptors["difficulty_presets"].GetDescriptor(preset.Key);
			}
			// Receives the full perk list, so it must run after every magnum_perks row has been
			// parsed.
			MagnumPerkRecord.CacheChilds(Data.MagnumPerks.Records);
			// The timing covers only the actor mesh loop below, not the config parsing above.
			DateTime now = DateTime.Now;
			// Every actor needs an ActorDescriptor and a packed asset named after its Id. A
			// missing or differently typed descriptor makes the as-cast null, and the mesh
			// assignment below then throws.
			foreach (ActorRecord actorRecord in Data.Actors.Records)
			{
				ActorDescriptor actorDescriptor = actorRecord.ContentDescriptor as ActorDescriptor;
				// The asset path is PackedActors combined with the Id plus _packed; for example,
				// Id abc reads PackedActors/abc_packed. The asset's bytes are wrapped in a memory
				// stream so the mesh can be read with a BinaryReader.
				using (MemoryStream memoryStream = new MemoryStream(CustomResources.Load<TextAsset>(Path.Combine("PackedActors", actorRecord.Id + "_packed")).bytes))
				{
					using (BinaryReader binaryReader = new BinaryReader(memoryStream))
					{
						// The deserialized mesh is stored on the descriptor that the actor record
						// references.
						actorDescriptor.LoadedMesh = MeshSerialization.DeserializePackedActorMesh(binaryReader);
						binaryReader.Close();
					}
				}
			}
			TimeSpan timeSpan = DateTime.Now - now;
			// Logs the seconds with two decimals; for example, a 1.237 second span logs as 1.24.
			Debug.Log(string.Format("Actors loaded, process took {0:0.00} seconds.", timeSpan.TotalSeconds));
		}
	}
}
