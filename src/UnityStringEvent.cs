/*
 * Non-generic UnityEvent type whose listeners receive one string.
 */
using UnityEngine.Events;

namespace MELLAFEN
{
    public class UnityStringEvent : UnityEvent<string>
    {
    }
}
