namespace MELLAFEN
{
    /// <summary>
    /// Surface of a tileset, choosing the step sound played on it.
    /// </summary>
    public enum SurfaceMaterialType
    {
        Metal,
        Liquid,
        Ground,
        Virtual
    }
}
