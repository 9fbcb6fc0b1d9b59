using System;
using System.IO;

namespace Obvilin.Service.Shared
{
    public partial class BlipFramer
    {
        private partial class PendingFrameMessage
        {
            /// <summary>
            /// Returns the whole message once every frame has arrived, each frame's contents
            /// unmasked with its own mask and joined in frame order; null while frames are missing.
            /// </summary>
            public byte[]? TryGetTotalStream(Action<string>? logger)
            {
                foreach (var frame in _frames)
                {
                    if (frame is null)
                    {
                        return null;
                    }
                }

                using var total = new MemoryStream();
                foreach (var frame in _frames)
                {
                    var contents = frame!.MessageContents;
                    byte[] mask = { frame.Mask.Item1, frame.Mask.Item2, frame.Mask.Item3, frame.Mask.Item4 };
                    for (int i = 0; i < contents.Length; i++)
                    {
                        total.WriteByte((byte)(contents[i] ^ mask[i % 4]));
                    }
                }
                logger?.Invoke($"frames joined: {_frames.Length}, {total.Length} bytes");
                return total.ToArray();
            }
        }
    }
}
