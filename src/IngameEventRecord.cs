namespace MELLAFEN
{
    /// <summary>
    /// Config row shared by every random event: its draw weight against the other candidates, the
    /// chance that it then fires, and the portrait and caption of the dialog that announces it.
    /// </summary>
    public class IngameEventRecord : ConfigTableRecord
    {
        public float Weight { get; set; }

        public float Chance { get; set; }

        public string PortraitId { get; set; }

        public string DialogCaptionTag { get; set; }
    }
}
