/*
 * Describes one perk effect on a single MagnumParameter as an add, subtract or multiply operation.
 * ModifyParameter returns only the change to apply, not the new value, so a caller can add the
 * results of many modifiers onto a running total. Modifiers aimed at other parameters contribute
 * zero. MagnumProgression.ModifyWithParameter sums these deltas across all purchased perks.
 */
using UnityEngine;

namespace MELLAFEN
{
    public struct MagnumParameterModifier
    {
        private readonly MagnumParameter _spaceshipParameter;
        private readonly OperationType _operationType;
        private readonly float _modifier;

        public MagnumParameter Parameter => _spaceshipParameter;

        public OperationType OperationType => _operationType;

        public float Value => _modifier;

        public MagnumParameterModifier(MagnumParameter spaceshipParameter, OperationType operationType,
            float modifier)
        {
            _spaceshipParameter = spaceshipParameter;
            _operationType = operationType;
            _modifier = modifier;
        }

        public float ModifyParameter(MagnumParameter spaceshipParameter, float baseValue)
        {
            // A modifier for a different parameter yields no change, which lets callers run every
            // modifier of a perk against any parameter.
            if (spaceshipParameter != _spaceshipParameter)
            {
                return 0.0f;
            }

            var result = 0.0f;
            switch (_operationType)
            {
                case OperationType.Add:
                    result = _modifier;
                    break;
                case OperationType.Subtract:
                    result = _modifier * -1;
                    break;
                case OperationType.Multiply:
                    // Multiply is turned into a delta, for example base 20 with modifier 1.25
                    // gives 25 - 20 = 5, so adding it to the base yields the product.
                    result = baseValue * _modifier - baseValue;
                    break;
                default:
                    // An unknown operation logs an error and contributes 0.
                    Debug.LogError("Can't support operation type");
                    break;
            }

            return result;
        }

        public override string ToString()
        {
            return $"MagnumParameter: {_spaceshipParameter} | OperationType: {_operationType} | Value {_modifier}";
        }
    }
}
