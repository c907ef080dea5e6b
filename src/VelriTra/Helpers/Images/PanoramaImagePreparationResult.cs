/*
 * What an image provider hands back for one panorama: its state and, once ready, the tiles with
 * the shot time and the grid and tile sizes.
 */
using System;
using System.Collections.Generic;
using static VelriTra.Helpers.Images.PanoramaImageReadyStates;

namespace VelriTra.Helpers.Images
{
    public class PanoramaImagePreparationResult
    {
        public List<ImagePart> ImageSourcesAndDetails { get; set; }
        public State State { get; set; }
        public DateTime ShotDateTime { get; set; }
        public int ColumnsCount { get; set; }
        public int RowsCount { get; set; }
        public int TileWidth { get; set; }
        public int TileHeight { get; set; }

        public PanoramaImagePreparationResult(State state)
        {
            State = state;
        }

        public PanoramaImagePreparationResult(List<ImagePart> imageSourcesAndDetails, State state, DateTime shotDateTime,
            int columnsCount, int rowsCount, int tileWidth, int tileHeight)
        {
            ImageSourcesAndDetails = imageSourcesAndDetails;
            State = state;
            ShotDateTime = shotDateTime;
            ColumnsCount = columnsCount;
            RowsCount = rowsCount;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
        }
    }
}
