/*
 * Saves an integer amount rounded from the given float and a damage type taken from the effect id;
 * HasImmune is true only when that amount is positive.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class WoundEffectImmune : WoundEffect
	{
		[Save]
		public int Value { get; private set; }

		[Save]
		public string DamageType { get; private set; }

		public bool HasImmune => Value > 0;

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectImmune()
		{
		}

		public WoundEffectImmune(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = Mathf.RoundToInt(value);
			DamageType = GetDamageType(effectId);
			Endless = true;
		}

		private string GetDamageType(string effectId)
		{
			// Returns the text after the first underscore, so "x_y_z" gives "y_z". An id with no
			// underscore, or ending right after its first one, logs an error and yields an empty
			// string.
			var underscoreIndex = effectId.IndexOf('_');
			if (underscoreIndex != -1 && underscoreIndex < effectId.Length - 1)
			{
				return effectId.Substring(underscoreIndex + 1);
			}
			else
			{
				Debug.LogError($"Invalid effectId format: {effectId}");
				return string.Empty;
			}
		}
	}
}
