/*
 * Turns raw bytes received from the service into a message. Each byte array is one MessagePack
 * frame, holding either a whole message or one piece of a multi-frame message. Pieces are
 * collected per MessageID in _pendingFrameMessages across calls until the pending entry yields a
 * complete payload, and that entry is then removed. Any complete payload is gunzipped and
 * deserialized as BlipMessageFromService, and Read returns null while a message is still
 * incomplete.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;

namespace Obvilin.Service.Shared
{
	public partial class BlipFramer
	{
		private readonly Action<string> _logger;
		private readonly Dictionary<Guid, PendingFrameMessage> _pendingFrameMessages = new Dictionary<Guid, PendingFrameMessage>();

#pragma warning disable CA1812
		private partial class PendingFrameMessage
		{
			/// <summary>
			/// Frames are stored by MessageFrameNumber, so they can arrive in any order. Each
			/// number must lie below the first frame's MaxFrameNumber or the array store throws,
			/// and a repeated number overwrites the earlier frame.
			/// </summary>
			BlipMessageFrame[] _frames;
			int _maxFrameExpected;

			public PendingFrameMessage(BlipMessageFrame firstFrame)
			{
				_maxFrameExpected = firstFrame.MaxFrameNumber;
				_frames = new BlipMessageFrame[_maxFrameExpected];
				_frames[firstFrame.MessageFrameNumber] = firstFrame;
			}

			public void AppendFrame(BlipMessageFrame frame)
			{
				_frames[frame.MessageFrameNumber] = frame;
			}
		}
#pragma warning restore CA1812

		public BlipFramer(Action<string> logger)
		{
			_logger = logger;
		}

		public BlipMessageFromService? Read(byte[] arr)
		{
			BlipMessageFrame frame = MessagePackSerializer.Deserialize<BlipMessageFrame>(arr);
			byte[]? processedMessage = null;
			if (frame.MaxFrameNumber == 0)
			{
				byte[] messageContent = frame.MessageContents.ToArray();
				(byte msk1, byte msk2, byte msk3, byte msk4) = frame.Mask;
				byte[] mask = new[] { msk1, msk2, msk3, msk4 };
				// Unmasks by XOR with the four mask bytes in turn; for example, byte 5 uses
				// mask[1], since 5 % 4 = 1.
				for (int i = 0; i < messageContent.Length; i++)
				{
					byte maskByte = mask[i % 4];
					byte val = messageContent[i];
					byte valUnmasked = (byte)(val ^ maskByte);
					messageContent[i] = valUnmasked;
				}

				processedMessage = messageContent;

			} else
			{
				// Check whether we have previously started receiving frames of this message.
				if (!_pendingFrameMessages.TryGetValue(frame.MessageID, out var pendingFrameMessage))
				{
					pendingFrameMessage = new PendingFrameMessage(frame);
					_pendingFrameMessages[frame.MessageID] = pendingFrameMessage;
				} else
				{
					pendingFrameMessage.AppendFrame(frame);
				}

				// Check whether this message is complete.
				byte[]? rv = pendingFrameMessage.TryGetTotalStream(null);
				if (rv != null)
				{
					processedMessage = rv;
					_pendingFrameMessages.Remove(frame.MessageID);
				}
					
			}

			if (processedMessage != null)
			{

				using (var decompressedData = new MemoryStream())
				using (var input = new MemoryStream(processedMessage))
				{
					using (var dstream = new GZipStream(input, CompressionMode.Decompress))
					{
						dstream.CopyTo(decompressedData);
					}
					BlipMessageFromService rv = MessagePackSerializer.Deserialize<BlipMessageFromService>(decompressedData.ToArray());
					return rv;
				}
			}
			return null;
		}
	}
}
