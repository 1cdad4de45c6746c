/*
 * Holds one drop entry: a tech level, a list of content ids, a weight and points, with a copy
 * method and a readable text form.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ContentDropRecord: IDroppableInfo
    {
        public int TechLevel { get; set; }
        public List<string> ContentIds { get; set; }
        public float Weight { get; set; }
        public float Points { get; set; }

        /// <summary>
        /// Copies t into this instance and gives ContentIds a new list, so later edits to t's list
        /// don't show here. t.ContentIds must not be null.
        /// </summary>
        public void Clone(ContentDropRecord t)
        {
            this.TechLevel = t.TechLevel;

            this.ContentIds = new List<string>();
            this.ContentIds.AddRange(t.ContentIds);

            this.Weight = t.Weight;
            this.Points = t.Points;
        }

        public override string ToString()
        {
            if (this.ContentIds == null)
                return "Empty";

            // Ids are joined with single spaces after the "Content: " prefix.
            return "Content: " + String.Join(' ', this.ContentIds);
        }
    }
}
