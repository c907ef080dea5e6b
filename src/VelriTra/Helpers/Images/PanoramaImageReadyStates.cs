/*
 * How far the preparation of a panorama got.
 */
namespace VelriTra.Helpers.Images
{
    public class PanoramaImageReadyStates
    {
        public enum State
        {
            Uninitialized,
            SourceUrisReady,
            ImageReady,
            RequestCancelled,
            Error
        }
    }
}
