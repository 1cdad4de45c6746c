/*
 * A saved production order along with the item ids it requires; for example, StartTime 10:00 and
 * DurationInHours 5 give a FinishTime of 15:00.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ProduceOrder
    {
        [Save]
        public string OrderId;
        [Save]
        public int Count;
        [Save]
        public int DurationInHours;
        [Save]
        public DateTime StartTime;
        [Save]
        public List<string> RequiredItems = new List<string>();

        public DateTime FinishTime => StartTime.AddHours(DurationInHours);
    }
}
