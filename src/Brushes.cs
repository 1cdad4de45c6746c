/*
 * Creates the editor's five brushes and loads each one with the default tile of its tileset type.
 * After that the getters return ready brushes. Before Initialize runs, each getter returns null.
 */
using UnityEngine;

#nullable enable

namespace MELLAFEN
{
    [RegisterInState]
    public class Brushes
    {
        private SurfaceBrush _surfaceBrush;
        private CornerWallBrush _cornerWallBrush;
        private FacadeWallBrush _facadeWallBrush;
        private RandomFacadeWallBrush _randomFacadeWallBrush;
        private BloodBrush _bloodBrush;

        public SurfaceBrush SurfaceBrush => _surfaceBrush;
        public CornerWallBrush CornerWallBrush => _cornerWallBrush;
        public FacadeWallBrush FacadeWallBrush => _facadeWallBrush;
        public RandomFacadeWallBrush RandomFacadeWallBrush => _randomFacadeWallBrush;
        public BloodBrush BloodBrush => _bloodBrush;

        public void Initialize()
        {
            _cornerWallBrush = new CornerWallBrush();
            _facadeWallBrush = new FacadeWallBrush();
            _randomFacadeWallBrush = new RandomFacadeWallBrush();
            // The surface brush is given the corner wall brush instance itself, so that brush has
            // to be created before this line.
            _surfaceBrush = new SurfaceBrush(_cornerWallBrush);
            _bloodBrush = new BloodBrush();

            Data.Tilesets.GetDefaultTile<SurfaceTileset>(out var tileIdx, out var tileset);
            _surfaceBrush.Set(tileIdx, tileset);

            Data.Tilesets.GetDefaultTile<CornerWallTileset>(out tileIdx, out tileset);
            _cornerWallBrush.Set(tileIdx, tileset);

            Data.Tilesets.GetDefaultTile<FacadeWallTileset>(out tileIdx, out tileset);
            _facadeWallBrush.Set(tileIdx, tileset);
            // Both facade brushes are set to the same default facade tile and tileset.
            _randomFacadeWallBrush.Set(tileIdx, tileset);

            Data.Tilesets.GetDefaultTile<BloodTileset>(out tileIdx, out tileset);
            _bloodBrush.Set(tileIdx, tileset);
        }
    }
}
