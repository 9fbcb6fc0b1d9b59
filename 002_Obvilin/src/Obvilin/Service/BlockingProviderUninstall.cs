using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Obvilin.ProviderInterface;
using Obvilin.Client.Core;

namespace Obvilin.Service
{
    /// <summary>
    /// Tries to ensure that providers that we once used were uninstalled.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class stores a list of all blocking providers that were ever established on this system,
    /// in order to tell them to uninstall later.
    /// </para>
    /// <para>
    /// The list is kept in the file <c>bpused.uninstallInfo</c> next to the program.
    /// Newly seen providers are added to it by <see cref="NoteEverEstablished"/>.
    /// </para>
    /// </remarks>
    public static class BlockingProviderUninstall
    {
        /// <summary>
        /// Must stay above _everEstablished: static fields initialise in text order, and
        /// ReadEverEstablishedFile reads this path.
        /// </summary>
        private static readonly string _everEstablishedFilePath = Client.Core.Utilities.GetFullPathToFileNextToProgram("bpused.uninstallInfo");
        private static readonly HashSet<string> _everEstablished = ReadEverEstablishedFile();

        private static HashSet<string> ReadEverEstablishedFile()
        {
            try
            {
                // A missing file or any read failure yields an empty set, and then no provider is
                // told to uninstall.
                if (File.Exists(_everEstablishedFilePath))
                {
                    string[] lines = File.ReadAllLines(_everEstablishedFilePath, Encoding.UTF8);
                    return new HashSet<string>(lines);
                }
            }
            catch
            {
            }

            return new HashSet<string>();
        }

        /// <summary>
        /// Stores that this particular provider was used.
        /// </summary>
        public static void NoteEverEstablished(IBlockingProvider blockingProvider)
        {
            // The whole file is rewritten with the full set on each call; a provider seen before
            // is not repeated, and write errors reach the caller.
            _everEstablished.Add(blockingProvider.ProviderName);
            File.WriteAllLines(_everEstablishedFilePath, _everEstablished, Encoding.UTF8);
        }

        /// <summary>
        /// Ensure that the provider has uninstalled.
        /// </summary>
        public static void UninstallBlockingProvider(this IBlockingProvider blockingProvider)
        {
            // In case the provider isn't available on this system, just ignore it.
            if (blockingProvider.CanRunInEnvironment != ProviderAvailabilityResult.IsAvailable)
            {
            }

            // Tell provider to uninstall.
            else if (_everEstablished.Contains(blockingProvider.ProviderName))
            {
                // Replacing the blocks with an empty set removes the blocks the provider has installed.
                blockingProvider.ReplaceBlocksWithNewBlocks(new IBlockingEntry[0], null, new SilentLog());
            }
        }

        /// <summary>
        /// Discards all messages a provider logs while its blocks are being cleared during
        /// uninstall.
        /// </summary>
        internal class SilentLog : IProviderLog
        {
            public void Log(string log, bool important=false)
            {
              // silence.
            }
        }
    }
}
