// Stands in for a store workshop item; no store lists any here, only a test builds one.
namespace MELLAFEN
{
    /// <summary>
    /// A subscribed workshop item: its title and the folder its content was downloaded to.
    /// </summary>
    public class WorkshopItem
    {
        public string Title;
        public string ContentPath;
    }
}
