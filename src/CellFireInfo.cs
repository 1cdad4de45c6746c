/*
 * Snapshot of a fire burning on one map cell, copied from a FireInCell and written to save data as
 * a single space-separated string.
 */
using System;
using SimpleJSON;

namespace MELLAFEN;

public struct CellFireInfo
{
    public CellPosition pos;
    public EFireType type;
    public int duration;
    public bool isPlayerFire;
    public float ShowAt;

    public static CellFireInfo FromCell(FireInCell fireInCell)
    {
        return new CellFireInfo()
        {
            pos = fireInCell.pos,
            type = fireInCell.type,
            duration = fireInCell.duration,
            isPlayerFire = fireInCell.isPlayerFire,
            ShowAt = fireInCell.ShowAt
        };
    }

    public static CellFireInfo Empty()
    {
        return new CellFireInfo()
        {
            type = EFireType.None,
        };
    }
    
    /// <summary>
    /// Writes X, Y, fire type name, duration and the player-fire flag; a fire at (3, 7) with
    /// duration 4 lit by the player becomes "3 7 &lt;type name&gt; 4 True".
    /// </summary>
    public JSONNode SaveToJSON()
    {
        return new JSONString($"{pos.X} {pos.Y} {type} {duration} {isPlayerFire}");
    }
    
    public static CellFireInfo FromJSON(JSONNode node)
    {
        // Reads the tokens back in the order SaveToJSON writes them; the type token must be an
        // EFireType name or Enum.Parse throws, and fewer than five tokens runs past the array.
        string[] array = node.Value.Split(' ');
        int currentPos = 0;
        int x = ParseHelper.ParseInt(array[currentPos++]);
        int y = ParseHelper.ParseInt(array[currentPos++]);
        return new CellFireInfo()
        {
            pos = new CellPosition(x, y),
            type = Enum.Parse<EFireType>(array[currentPos++]),
            duration = ParseHelper.ParseInt(array[currentPos++]),
            isPlayerFire = ParseHelper.ParseBool(array[currentPos++])
        };
    }
}
