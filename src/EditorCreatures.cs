/*
 * Shared list of the creature preview views placed in the editor.
 */
using System.Collections.Generic;

#nullable enable

namespace MELLAFEN
{
    [RegisterInState]
    public class EditorCreatures
    {
        public readonly List<CreatureEditorView> Monsters = new List<CreatureEditorView>();
    }
}
