using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// One shipment of items between two stations, delivered by ShippingSystem when game time
    /// reaches DeliveryDate.
    /// </summary>
    public class Shipping
    {
        [Save] public string DepartureStationId;
        [Save] public string DeliveryStationId;
        [Save] public DateTime StartTime;
        [Save] public DateTime DeliveryDate;
        [Save] public List<BasePickupItem> Items = new List<BasePickupItem>();
    }
}
