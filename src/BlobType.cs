/*
 * Distinguishes a land blob from a water blob.
 */
namespace ProjectAutomata
{
    public enum BlobType
    {
        Land,
        Water
    }
}
