/*
 * An instance together with the result of preparing its panorama.
 */
using VelriTra.Helpers.Images;
using VelriTra.LocationObjects;

namespace VelriTra.Repositories
{
    /// <summary>
    /// Pairs one instance with the outcome of preparing its panorama. The constructor stores both
    /// references as given, without any check, and both properties can still be set afterwards.
    /// </summary>
    public class InstanceRepositoryEntry
    {
        public PelravexInstance Instance { get; set; }
        public PanoramaImagePreparationResult PreparationResult { get; set; }

        public InstanceRepositoryEntry(PelravexInstance instance, PanoramaImagePreparationResult preparationResult)
        {
            Instance = instance;
            PreparationResult = preparationResult;
        }
    }
}
