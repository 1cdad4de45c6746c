/*
 * Declares a tileset type that adds no fields or logic to BaseTileset.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class AutoDecalTileset : BaseTileset
    {
    }
}
