/*
 * Empty data asset type that the editor menu can create.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New SpaceObject", menuName = "Data/Descriptors/SpaceObject")]
    public class SpaceObjectDescriptor : ScriptableObject
    {
    }
}
