/*
 * Groups several pickup records under one Id. The first entry in Records is the primary one and
 * supplies ItemDesc, so Records must be non-empty before ItemDesc or PrimaryRecord is read.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
	public class CompositeItemRecord : BasePickupItemRecord
	{
		public CompositeItemRecord(string id) 
		{
			Id = id;
		}

		public override ItemContentDescriptor ItemDesc => PrimaryRecord.ItemDesc;

		/// <summary>
		/// Returns the first record that is a T, subclasses included, or null if there is none.
		/// </summary>
		public T GetRecord<T>() where T : BasePickupItemRecord
		{
			foreach (var curRecord in Records)
			{
				if (curRecord is T result) return result;
			}

			return null;
		}

		/// <summary>
		/// Unlike the generic overload, this needs an exact runtime type match, so a subclass of
		/// type is not returned.
		/// </summary>
		public BasePickupItemRecord GetRecord(Type type)
		{
			foreach (var curRecord in Records)
			{
				if (curRecord.GetType() == type) return curRecord;
			}

			return null;
		}

		public List<BasePickupItemRecord> Records { get; set; } = new List<BasePickupItemRecord>();
		public BasePickupItemRecord PrimaryRecord => Records[0];
	}
}
