/*
 * Shared settings object; AutoShutdown is set by the /S start argument.
 */
namespace PointCloudProcessor
{
    internal class GlobalConfig
    {
        public bool AutoShutdown = false;
    }
}
