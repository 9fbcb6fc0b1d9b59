namespace Obvilin.Service
{
    /// <summary>
    /// Helper values for setting WCF buffer sizes.
    /// </summary>
    static class WCFLimits
    {
        /// <summary>
        /// 256 MiB (268435456 = 256 × 1024 × 1024), the largest message WCF will accept.
        /// </summary>
        public const long MaxSizeInByte = 268435456;
        /// <summary>
        /// 64 MiB (67108864 = 64 × 1024 × 1024) for the buffer pool.
        /// </summary>
        public const long MaxBufferPoolSizeInBytes = 67108864;
        public const long MaxBufferSize = 268435456;
    }
}
