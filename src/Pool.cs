using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Reusable copies of one prefab. Take hands out an active copy, making a new one when none is
    /// free; Put deactivates a copy and parks it under the pool until it is taken again.
    /// </summary>
    public class Pool : MonoBehaviour
    {
        [SerializeField] private GameObject _prefab;

        private readonly Stack<GameObject> _free = new Stack<GameObject>();

        public GameObject Take()
        {
            var obj = _free.Count > 0 ? _free.Pop() : Instantiate(_prefab, transform, false);
            obj.SetActive(true);
            return obj;
        }

        public void Put(GameObject obj, bool worldPositionStays = false)
        {
            obj.SetActive(false);
            obj.transform.SetParent(transform, worldPositionStays);
            _free.Push(obj);
        }
    }
}
