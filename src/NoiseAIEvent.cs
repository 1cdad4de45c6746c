/*
 * Event of type Noise that holds the cell where a noise happened and its NoiseType, both read-only
 * after construction.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class NoiseAIEvent : IAIEvent
    {
        public readonly CellPosition NoisePosition;
        public readonly NoiseType NoiseType;

        public AIEventType EventType => AIEventType.Noise;
        public NoiseAIEvent(CellPosition noisePosition, NoiseType noiseType)
        {
            NoisePosition = noisePosition;
            NoiseType = noiseType;
        }
    }
}
