/*
 * Config table row describing one node of the perk graph, with its parent links, graph position,
 * modifiers and upgrade price.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class MagnumPerkRecord : ConfigTableRecord
    {
        public bool Enabled                          { get; set; }
        public List<string> Parents                  { get; set; }
        /// <summary>
        /// Starts empty and is filled by CacheChilds from the other records' Parents lists.
        /// </summary>
        public List<string> Childs                   { get; set; } = new List<string>();
        public string ModuleId                       { get; set; }
        public string DepartmentId                   { get; set; }
        
        public bool IsDepartment                     { get; set; }
        
        public CellPosition PositionInGraph          { get; set; }
        public List<MagnumParameterModifier> Modifiers             { get; set; }
        public List<string> UpgradePrice                        { get; set; }

        /// <summary>
        /// Builds the reverse links. For every record, each parent id is looked up by a linear
        /// scan, and the child's Id is added to that parent's Childs if it is missing, so a second
        /// call adds nothing. Every record needs a non-null Parents list, and every parent id must
        /// match some record's Id, since GetParent returns null otherwise.
        /// </summary>
        public static void CacheChilds(IEnumerable<MagnumPerkRecord> records)
        {
            foreach (var child in records)
            {
                foreach (var parentId in child.Parents)
                {
                    var parent = GetParent(parentId);
                    if (!parent.Childs.Contains(child.Id))
                    {
                        parent.Childs.Add(child.Id);    
                    }
                }
            }
            
            MagnumPerkRecord GetParent(string perkId)
            {
                foreach (var record in records)
                {
                    if (record.Id.Equals(perkId))
                    {
                        return record;
                    }
                }
                
                return null;
            }
        }
    }
}
