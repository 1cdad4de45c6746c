namespace MELLAFEN
{
    /// <summary>
    /// Saved state of one faction of the space map. Record is not saved: it is looked up again by
    /// Id after loading.
    /// </summary>
    public class Faction : IAfterLoad
    {
        [Save] public string Id;
        [Save] public FactionType FactionType;
        [Save] public string CurrentAlliance = string.Empty;

        [Save] public int BasePower;
        [Save] public int Power;
        [Save] public int CurrentTechLevel;
        [Save] public float TechExp;
        [Save] public float PlayerReputation;

        /// <summary>
        /// Fields, not properties: trading passes PlayerTradePoints by ref.
        /// </summary>
        [Save] public int PlayerTradePoints;
        [Save] public int AllTimeTradingPoints;

        /// <summary>
        /// IncomeDelta is a struct, so these stay fields for Add and NextWeek to change them in place.
        /// </summary>
        [Save] public IncomeDelta PowerDelta;
        [Save] public IncomeDelta TechExpDelta;

        /// <summary>
        /// Highest power and tech news milestones already announced; -1 means none.
        /// </summary>
        [Save] public int PowerGainNewsIndex = -1;
        [Save] public int TechLevelGainNewsIndex = -1;

        [Save] public string QuestlineId = string.Empty;
        [Save] public string CurrentStrategy = string.Empty;
        [Save] public StrategyProgressData StratProgData = new StrategyProgressData();

        /// <summary>
        /// Portrait record id that replaces the faction's own portrait when set.
        /// </summary>
        [Save] public string OverridenPortraitId = string.Empty;

        public FactionRecord Record { get; private set; }

        /// <summary>
        /// The overriding portrait if one is set; else "faction_{Id}_{strategy}" for factions whose
        /// portrait follows their strategy (when such a portrait exists); else "faction_{Id}".
        /// </summary>
        public PortraitDescriptor Portrait
        {
            get
            {
                ConfigTableRecord portraitRecord = null;
                if (!string.IsNullOrEmpty(OverridenPortraitId))
                {
                    portraitRecord = Data.Portraits.GetRecord(OverridenPortraitId, true);
                }

                if (portraitRecord == null && Record != null && Record.PortraitsByStrategy && !string.IsNullOrEmpty(CurrentStrategy))
                {
                    portraitRecord = Data.Portraits.GetRecord($"faction_{Id}_{CurrentStrategy}", true);
                }

                if (portraitRecord == null)
                {
                    portraitRecord = Data.Portraits.GetRecord($"faction_{Id}");
                }

                return portraitRecord?.ContentDescriptor as PortraitDescriptor;
            }
        }

        /// <summary>
        /// A new faction with the starting values of its factions table row.
        /// </summary>
        public static Faction Create(string id)
        {
            var record = Data.Factions.GetRecord(id);
            var faction = new Faction
            {
                Id = id,
                Record = record,
                FactionType = record.FactionType,
                CurrentAlliance = record.AllianceType ?? string.Empty,
                BasePower = record.InitialPower,
                Power = record.InitialPower,
                CurrentTechLevel = record.InitialTechLevel,
                PlayerReputation = record.InitialPlayerReputation
            };
            return faction;
        }

        public void OnAfterLoad()
        {
            Record = Data.Factions.GetRecord(Id);
        }
    }
}
