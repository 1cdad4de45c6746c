/*
 * Tracks the plan being edited and the location it belongs to, loading and saving it through
 * DungeonGenerationPlanLoader. Load and CreateDuplicated work on other plans without changing
 * CurrentPlan or CurrentLocation.
 */
namespace MELLAFEN
{
    public class MapGenPlanManager
    {
        public DungeonGenerationPlan CurrentPlan { get; private set; }
        public string CurrentLocation { get; private set; }

        /// <summary>
        /// The loadIfNotExist flag is passed on, so a missing plan is only created and saved when it is true.
        /// </summary>
        public void LoadOrCreate(string locationId, bool loadIfNotExist = true)
        {
            // The location is recorded even when no plan results, so CurrentPlan can be null while
            // CurrentLocation is set; Save then does nothing.
            CurrentLocation = locationId;
            DungeonGenerationPlanLoader.LoadPlan(out var loadedPlan, locationId, loadIfNotExist);
            CurrentPlan = loadedPlan;
        }

        public DungeonGenerationPlan Load(string locationId)
        {
            // Never creates a file; returns null when the plan does not exist.
            DungeonGenerationPlanLoader.LoadPlan(out var loadedPlan, locationId, false);
            return loadedPlan;
        }

        public void CreateDuplicated(DungeonGenerationPlan sourcePlan, string targetLocationId)
        {
            var newPlan = new DungeonGenerationPlan();
            // The copy is saved under the target id, replacing any plan already stored there.
            newPlan.Copy(sourcePlan);
            DungeonGenerationPlanLoader.SavePlan(newPlan, targetLocationId);
        }

        public void Save()
        {
            if (CurrentPlan == null || string.IsNullOrEmpty(CurrentLocation))
                return;
            DungeonGenerationPlanLoader.SavePlan(CurrentPlan, CurrentLocation);
        }
    }
}
