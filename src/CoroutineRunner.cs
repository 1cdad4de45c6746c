/*
 * Adds no members; it only gives SingletonMonoBehaviour a concrete component type.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class CoroutineRunner : SingletonMonoBehaviour<CoroutineRunner>
    {
    }
}
