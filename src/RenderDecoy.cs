/*
 * Base for a MonoBehaviour that stands in for a MapObstacle's look. It copies the obstacle's id,
 * visual state, name and occupied cells, and saves them by hand as a JSON object whose
 * "Additional" entry belongs to the subclass. Subclasses supply how position is copied, how
 * visuals are chosen and what extra data is stored; Initialize fixes the order of those steps. The
 * shared helpers write cells and vectors as space-separated strings.
 */
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN;

public abstract class RenderDecoy : MonoBehaviour, IManualLoad, IManualSave
{
    [field: SerializeField] public int UniqueId { get; set; }
    [field: SerializeField] public string VisualState { get; set; }
    [field: SerializeField] public string ObjName { get; set; }
    public List<CellPosition> OccupiedCells {get; set; }

    /// <summary>
    /// Identity fields are set before CopyPosition and UpdateVisuals because subclasses read
    /// VisualState to choose what to show; the cell list is copied, so later changes to the
    /// obstacle's list do not reach the decoy.
    /// </summary>
    public void Initialize(MapObstacle obstacle)
    {
        OccupiedCells = new List<CellPosition>(obstacle.OccupiedCells);
        UniqueId = obstacle.UniqueId;
        VisualState = obstacle.CurrentVisualStateId;
        ObjName = obstacle.ObjName;
        CopyPosition(obstacle);
        UpdateVisuals(obstacle);
    }

    /// <summary>
    /// Keys must match those OnManualSave writes; the subclass part is read last, from
    /// "Additional".
    /// </summary>
    public void OnManualLoad(JSONNode node)
    {
        LoadOccupiedCells(node["Cells"]);
        UniqueId = ParseHelper.ParseInt(node["ObjId"].Value);
        VisualState = node["VisualState"].Value;
        ObjName = node["ObjName"].Value;
        OnLoad(node["Additional"]);
    }

    /// <summary>
    /// Cells are stored as an array of "x y" strings, e.g. ["2 3","2 4"], next to the id, state,
    /// name and subclass data.
    /// </summary>
    public JSONNode OnManualSave()
    {
        JSONObject jsonObject = new JSONObject
        {
            ["Cells"] = SaveOccupiedCells(),
            ["ObjId"] = UniqueId,
            ["VisualState"] = VisualState,
            ["ObjName"] = ObjName,
            ["Additional"] = OnSave()
        };
        return jsonObject;
    }

    private JSONNode SaveOccupiedCells()
    {
        JSONArray jsonArray = new JSONArray();
        foreach (CellPosition cell in OccupiedCells)
        {
            jsonArray.Add(SaveCellPosition(cell));
        }
        return jsonArray;
    }

    /// <summary>
    /// Replaces the cell list rather than adding to it, so loading twice leaves no duplicates.
    /// </summary>
    private void LoadOccupiedCells(JSONNode node)
    {
        JSONArray jsonArray = node.AsArray;
        OccupiedCells = new List<CellPosition>();
        foreach (JSONNode child in jsonArray.Children)
        {
            OccupiedCells.Add(LoadCellPosition(child));
        }
    }

    private JSONNode SaveCellPosition(CellPosition cellPosition)
    {
        return new JSONString($"{cellPosition.X} {cellPosition.Y}");
    }

    private CellPosition LoadCellPosition(JSONNode node)
    {
        string[] array = node.Value.Split(' ');
        int currentPos = 0;
        int x = ParseHelper.ParseInt(array[currentPos++]);
        int y = ParseHelper.ParseInt(array[currentPos++]);
        return new CellPosition(x, y);
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator, so 1.5 is written "1.5" on every
    /// locale and does not clash with the separators.
    /// </summary>
    protected JSONNode SaveVector3(Vector3 value)
    {
        string v1 = value.x.ToString(CultureInfo.InvariantCulture);
        string v2 = value.y.ToString(CultureInfo.InvariantCulture);
        string v3 = value.z.ToString(CultureInfo.InvariantCulture);
        return new JSONString(v1 + " " + v2 + " " + v3);
    }

    protected string Vector3ToString(Vector3 value)
    {
        string v1 = value.x.ToString(CultureInfo.InvariantCulture);
        string v2 = value.y.ToString(CultureInfo.InvariantCulture);
        string v3 = value.z.ToString(CultureInfo.InvariantCulture);
        return v1 + " " + v2 + " " + v3;
    }

    /// <summary>
    /// Reads the three space-separated floats that SaveVector3 and Vector3ToString write, in x, y,
    /// z order.
    /// </summary>
    protected Vector3 LoadVector3(string value)
    {
        string[] array = value.Split(' ');
        int currentPos = 0;
        float x = ParseHelper.ParseFloat(array[currentPos++]);
        float y = ParseHelper.ParseFloat(array[currentPos++]);
        float z = ParseHelper.ParseFloat(array[currentPos++]);
        return new Vector3(x, y, z);
    }

    public abstract void UpdateVisuals(MapObstacle obstacle, bool onRestore = false);
    protected abstract void CopyPosition(MapObstacle obstacle);
    protected abstract JSONNode OnSave();
    protected abstract void OnLoad(JSONNode node);
}
