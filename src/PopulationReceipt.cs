/*
 * Config row for a population receipt: its faction, a minimum population percent, a linked
 * BartherReceiptId, production hours, and the success gain and failure loss.
 */
namespace MELLAFEN
{
    public class PopulationReceipt : ConfigTableRecord
    {
        public FactionType FactionType { get; set; }
        public float MinPopulationPercent { get; set; }
        public string BartherReceiptId {  get; set; }
        public float ProduceTimeInHours { get; set; }
        
        // Population
        public float SuccessPopAdd { get; set; }

        // Breaking Apart
        public float FailPopStepLoss { get; set; }
    }
}
