/*
 * Stores pairs of a string id and a Unity object in two serialized parallel arrays, where index i
 * of one array belongs with index i of the other. Every method that changes the arrays keeps both
 * the same length. Every lookup is a linear scan that returns the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
	public class DescriptorsCollection : ScriptableObject, IDescriptorsCollection
	{
		public string FirstId
		{
			get
			{
				if (_ids.Length == 0)
					return null;

				return _ids[0];
			}
		}
		
		public IEnumerable<UnityEngine.Object> Descriptors => _descriptors;
		public IEnumerable<string> Ids => _ids;

		[SerializeField] private UnityEngine.Object[] _descriptors = new UnityEngine.Object[0];
		[SerializeField] private string[] _ids = new string[0];

		public void AddDescriptor(string id, UnityEngine.Object descriptor)
		{
			// Both arrays grow by one and no existing id is checked, so a duplicate id is still
			// stored and lookups will only ever find the earlier one.
			Array.Resize(ref _descriptors, _descriptors.Length + 1);
			Array.Resize(ref _ids, _ids.Length + 1);
			_descriptors[^1] = descriptor;
			_ids[^1] = id;
		}

		public UnityEngine.Object GetDescriptor(string id)
		{
			for (var i = 0; i < _ids.Length; i++)
				if (_ids[i].Equals(id))
					return _descriptors[i];

			return null;
		}

		public bool TryGetDescriptor(string id, out UnityEngine.Object descriptor)
		{
			for (var i = 0; i < _ids.Length; i++)
			{
				if (_ids[i].Equals(id))
				{
					descriptor = _descriptors[i];
					return true;
				}
			}

			descriptor = null;
			return false;
		}

		public bool TryGetId(UnityEngine.Object descriptor, out string id)
		{
			for (var i = 0; i < _descriptors.Length; i++)
			{
				if (_descriptors[i].Equals(descriptor))
				{
					id = _ids[i];
					return true;
				}
			}

			id = null;
			return false;
		}

		public void Clear()
		{
			_descriptors =  Array.Empty<UnityEngine.Object>();
			_ids = Array.Empty<string>();
		}

		public bool IsObjectExist(UnityEngine.Object descriptor)
		{
			for (var i = 0; i < _descriptors.Length; i++)
				if (_descriptors[i].Equals(descriptor))
					return true;

			return false;
		}

		public void RemoveNulls()
		{
			var descs = new List<UnityEngine.Object>(_descriptors);
			var ids = new List<string>(_ids);
			// Walking backwards keeps the remaining indices valid after RemoveAt, and Unity's null
			// comparison here also catches destroyed objects.
			for (var i = descs.Count - 1; i >= 0; i--)
			{
				if (descs[i] == null)
				{
					descs.RemoveAt(i);
					ids.RemoveAt(i);
				}
			}
			
			// Each removal drops the pair at the same index from both lists, so ids stay aligned
			// with their descriptors.
			for (var i = ids.Count - 1; i >= 0; i--)
			{
				if (string.IsNullOrEmpty(ids[i]))
				{
					ids.RemoveAt(i);
					descs.RemoveAt(i);
				}
			}

			_descriptors = descs.ToArray();
			_ids = ids.ToArray();
		}
	}
}
