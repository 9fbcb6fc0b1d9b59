/*
 * Turns one received binary message into a BlipMessageFromService, or into null while a
 * multi-frame message is still incomplete. The input is a MessagePack BlipMessageFrame. With
 * MaxFrameNumber 0 its contents are unmasked with a 4-byte XOR mask; otherwise frames are gathered
 * per MessageID until the pending message yields its whole body. That body is gzip-decompressed
 * and deserialized as MessagePack. Partial messages live in _pendingFrameMessages between calls,
 * and the class has no locking of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MessagePack;

namespace Obvilin.Service.Shared
{
    public partial class BlipFramer
    {
        private readonly Action<string> _logger;

        [DebugLogToggle] private const bool _logFrames = false;

        // Matches the largest message size the client accepts; every frame carries at least one byte of it.
        private const int maxFramesPerMessage = 20512000;

        /// <summary>
        /// Sum of MaxFrameExpected over every message in _pendingFrameMessages. It rises when a
        /// message is first seen and falls when that message completes or is dropped for a
        /// frame-count mismatch.
        /// </summary>
        private int _pendingFrameCount;

        private readonly Dictionary<Guid, PendingFrameMessage> _pendingFrameMessages = new Dictionary<Guid, PendingFrameMessage>();

        public BlipFramer(Action<string> logger)
        {
            _logger = logger;
        }

        public BlipMessageFromService? Read(byte[] arr)
        {
            // Malformed input throws here, and BlipClient catches that and drops the message.
            var currentMessage = MessagePackSerializer.Deserialize<BlipMessageFrame>(arr);

            byte[]? actualMessage = null;
            if (currentMessage.MaxFrameNumber == 0)
            {
                // unframed message
                actualMessage = currentMessage.MessageContents.ToArray();
                var translatedMask = currentMessage.Mask;
                byte[] mask = { translatedMask.Item1, translatedMask.Item2, translatedMask.Item3, translatedMask.Item4 };
                // The mask repeats every four bytes: byte 5 is XORed with mask[1], and byte 8 with
                // mask[0].
                for (int i = 0; i < actualMessage.Length; i++)
                {
                    var maskByte = mask[i % 4];
                    var newMessageByte = (byte)((actualMessage[i]) ^ maskByte);
                    actualMessage[i] = newMessageByte;
                }
            }
            else
            {
                // A negative count could not size the frame array, and larger counts are refused
                // before any allocation.
                if (currentMessage.MaxFrameNumber < 0 || currentMessage.MaxFrameNumber > maxFramesPerMessage)
                {
                    throw new InvalidDataException("Invalid frame count.");
                }

                if (_pendingFrameMessages.TryGetValue(currentMessage.MessageID, out var pendingMessage))
                {
                    // A frame that disagrees with the first frame's count discards the whole
                    // partial message and releases its reserved count.
                    if (currentMessage.MaxFrameNumber != pendingMessage.MaxFrameExpected)
                    {
                        _pendingFrameMessages.Remove(currentMessage.MessageID);
                        _pendingFrameCount -= pendingMessage.MaxFrameExpected;
                        throw new InvalidDataException("Inconsistent frame count.");
                    }
                    // A repeated frame number replaces the earlier frame.
                    pendingMessage.AppendFrame(currentMessage);
                }
                else
                {
                    // With 20,000,000 frames pending, a new message declaring 600,000 would reach
                    // 20,600,000 and is refused.
                    if (_pendingFrameCount + currentMessage.MaxFrameNumber > maxFramesPerMessage)
                    {
                        throw new InvalidDataException("Too many pending frames.");
                    }
                    pendingMessage = new PendingFrameMessage(currentMessage);
                    _pendingFrameMessages[currentMessage.MessageID] = pendingMessage;
                    _pendingFrameCount += pendingMessage.MaxFrameExpected;
                }

                // A non-null result is the complete body; until then, this call returns null
                // below.
                var maybeActualMessage = pendingMessage.TryGetTotalStream(null);
                if (maybeActualMessage is { })
                {
                    actualMessage = maybeActualMessage;
                    _pendingFrameMessages.Remove(currentMessage.MessageID);
                    _pendingFrameCount -= pendingMessage.MaxFrameExpected;
                }
            }

            if (actualMessage is { })
            {
                using var decompressed = new MemoryStream();
                // The inner using closes the gzip stream before the decompressed buffer is read,
                // and a body that is not gzip data throws here.
                using (var compressedStream = new MemoryStream(actualMessage))
                using (var gzip = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    gzip.CopyTo(decompressed);
                }
                var result = MessagePackSerializer.Deserialize<BlipMessageFromService?>(decompressed.ToArray());
                return result;
            }

            return null;
        }

        private partial class PendingFrameMessage
        {
            /// <summary>
            /// Indexed by MessageFrameNumber; a null slot is a frame not yet received.
            /// </summary>
            private readonly BlipMessageFrame?[] _frames;
            private readonly int _maxFrameExpected;

            public PendingFrameMessage(BlipMessageFrame firstFrame)
            {
                _maxFrameExpected = firstFrame.MaxFrameNumber;
                // Valid numbers run from 0 to count minus one, so a count of 3 accepts frames 0, 1
                // and 2.
                if (firstFrame.MessageFrameNumber < 0 || firstFrame.MessageFrameNumber >= _maxFrameExpected)
                {
                    throw new InvalidDataException("Frame number out of range.");
                }
                _frames = new BlipMessageFrame?[_maxFrameExpected];
                _frames[firstFrame.MessageFrameNumber] = firstFrame;
            }

            public int MaxFrameExpected => _maxFrameExpected;

            public void AppendFrame(BlipMessageFrame frame)
            {
                if (frame.MessageFrameNumber < 0 || frame.MessageFrameNumber >= _frames.Length)
                {
                    throw new InvalidDataException("Frame number out of range.");
                }
                _frames[frame.MessageFrameNumber] = frame;
            }
        }
    }
}
