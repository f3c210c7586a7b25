/*
 * Selects which of three registry keys an LPMRegistry lookup reads.
 */
namespace LPM
{
    public enum LPMRegistryTarget
    {
        Update,
        Download,
        Installation
    }
}
