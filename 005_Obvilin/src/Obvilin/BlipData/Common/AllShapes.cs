using System;
using System.Collections.Generic;

using MessagePack;

using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.Common
{
    /// <summary>
    /// Returns a list of all shapes that are defined in this project.
    /// </summary>
    internal static class AllShapes
    {
        /// <summary>
        /// Gets a list of all shapes that are defined in this project.
        /// </summary>
        public static IReadOnlyList<Type> Types { get; } = new Type[]
        {
#pragma warning disable CS0618 // Type or member is obsolete
            typeof(DistributedBlockInfo),
#pragma warning restore CS0618 // Type or member is obsolete
        };

        /// <summary>
        /// No shape in this project is created blank through this path, so it always returns the
        /// default value with false.
        /// </summary>
        internal static (T, bool) CreateBlankSlateIfShape<T>()
        {
            return (default, false);
        }
    }
}
