/*
 * Carries a saved calorie consumption modifier, reported as ViewValue, while the description is
 * the raw EffectTag; the constructor taking a modifier makes the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectCalories : WoundEffect
	{
		[Save]
		public float CalorieConsumeModifier { get; set; }

		public override string LocalizedDesc => EffectTag;

		public override float ViewValue => CalorieConsumeModifier;

		public WoundEffectCalories()
		{
		}

		public WoundEffectCalories(string slotType, string parentWoundId, string effectId, float calorieConsumeModifier) : base(slotType, parentWoundId, effectId)
		{
			CalorieConsumeModifier = calorieConsumeModifier;
			Endless = true;
		}

	}
}
