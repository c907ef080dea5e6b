/*
 * Fetches the tiles of one panorama, whatever their source.
 */
using System.Threading.Tasks;
using VelriTra.Helpers.Images;

namespace VelriTra.InstanceObjects.Interfaces
{
    public interface IImageSourceAndDetailsProvider
    {
        Task<PanoramaImagePreparationResult> getPanoramaImage();
    }
}
