using System.Collections.Generic;

#nullable enable

namespace MELLAFEN
{
    /// <summary>
    /// Shared list of the item preview views in the editor, at most one view per cell.
    /// </summary>
    [RegisterInState]
    public class EditorItemsOnFloor
    {
        public readonly List<ItemEditorView> Items = new List<ItemEditorView>();

        /// <summary>
        /// Returns the view standing on the cell, or null.
        /// </summary>
        public ItemEditorView? GetItem(CellPosition cellPosition)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].pos.Equals(cellPosition))
                {
                    return Items[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Destroys the view on the cell, with all the items it stacks, and drops it from the list.
        /// </summary>
        public void Remove(CellPosition cellPosition)
        {
            var item = GetItem(cellPosition);
            if (item == null)
            {
                return;
            }
            SingletonMonoBehaviour<EditorViewsFactory>.Instance.Kill(item);
            Items.Remove(item);
        }
    }
}
