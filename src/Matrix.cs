/*
 * An endless effect whose only role is to put the creature in the Matrix visual state.
 */
namespace MELLAFEN;

public class Matrix : BaseEffect, IEffectWithVisualState
{
    public CreatureVisualState CreatureVisualState => CreatureVisualState.Matrix;

    public Matrix() => Endless = true;
}
