// Stand-in for the engine editor's asset database: the project path of an asset loaded from Assets/Resources.
using UnityEngine;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        public static string GetAssetPath(Object assetObject) => Resources.FileOf(assetObject);
    }
}
