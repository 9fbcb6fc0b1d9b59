/*
 * Defines MessagePack messages and values shared with the service. These are a hello message with
 * metrics, authentication mechanisms and an optional resource descriptor; two metric kinds that
 * can write themselves as text; and a family of typed extra-field values. Key indexes fix each
 * member's position in the serialized array, and the get-only members are filled through the
 * constructors on deserialization.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Text;

namespace Obvilin.Service.Shared
{
	[MessagePackObject]
	public class BlipHelloFromService : BlipMessageFromService
	{
		public BlipHelloFromService(IReadOnlyList<BlipMetric> metrics, IReadOnlyList<string> authenticationMechanisms, ResourceDescriptor? announcementSignedDataModel)
		{
			Metrics = metrics;
			AuthenticationMechanisms = authenticationMechanisms;
			_announcementSignedDataModel = announcementSignedDataModel;
		}

		[Key(0)]
		public IReadOnlyList<BlipMetric> Metrics { get; }

		[Key(1)]
		public IReadOnlyList<string> AuthenticationMechanisms { get; }

		readonly ResourceDescriptor? _announcementSignedDataModel;

		/// <summary>
		/// Null when no descriptor was passed to the constructor.
		/// </summary>
		[Key(2)]
		public ResourceDescriptor? AnnouncementSignedDataModel => _announcementSignedDataModel;
	}

	[MessagePackObject]
	public class BlipLongMetric : BlipMetric, IDumpable
	{
		public BlipLongMetric(string key, long value)
			: base(key)
		{
			Value = value;
		}

		[Key(1)]
		public long Value { get; }

		/// <summary>
		/// Writes key=value; for example, key depth with value 42 gives depth=42.
		/// </summary>
		public void Dump(StringBuilder sb)
		{
			sb.Append(Key);
			sb.Append('=');
			sb.Append(Value);
		}
	}

	[MessagePackObject]
	public class BlipEnumMetric : BlipMetric, IDumpable
	{
		public BlipEnumMetric(string key, int value, string textValue)
			: base(key)
		{
			Value = value;
			TextValue = textValue;
		}

		[Key(1)]
		public int Value { get; }

		[Key(2)]
		public string TextValue { get; }

		/// <summary>
		/// Writes the text value followed by the number in parentheses; for example, key mode, text
		/// Fast and value 2 give mode=Fast(2).
		/// </summary>
		public void Dump(StringBuilder sb)
		{
			sb.Append(Key);
			sb.Append('=');
			sb.Append(TextValue);
			sb.Append('(');
			sb.Append(Value);
			sb.Append(')');
		}
	}

	/// <summary>
	/// Union tags 0 to 3 let a field typed as this abstract base round-trip as its concrete
	/// subclass. The tag numbers are part of the serialized form, so existing ones must not be
	/// reassigned.
	/// </summary>
	[MessagePackObject]
	[Union(0, typeof(BlipExtraFieldBooleanValue))]
	[Union(1, typeof(BlipExtraFieldLongValue))]
	[Union(2, typeof(BlipExtraFieldStringValue))]
	[Union(3, typeof(BlipExtraFieldTimestampUTCValue))]
	public abstract class BlipExtraFieldValue
	{
		protected BlipExtraFieldValue(string key)
		{
			Key = key;
		}

		/// <summary>
		/// Each subclass puts its Value at key 1, after this shared Key at key 0.
		/// </summary>
		[Key(0)]
		public string Key { get; }
	}

	[MessagePackObject]
	public class BlipExtraFieldBooleanValue : BlipExtraFieldValue
	{
		public BlipExtraFieldBooleanValue(string key, bool value)
			: base(key)
		{
			Value = value;
		}

		[Key(1)]
		public bool Value { get; }
	}

	[MessagePackObject]
	public class BlipExtraFieldLongValue : BlipExtraFieldValue
	{
		public BlipExtraFieldLongValue(string key, long value)
			: base(key)
		{
			Value = value;
		}

		[Key(1)]
		public long Value { get; }
	}

	[MessagePackObject]
	public class BlipExtraFieldStringValue : BlipExtraFieldValue
	{
		public BlipExtraFieldStringValue(string key, string value)
			: base(key)
		{
			Value = value;
		}

		[Key(1)]
		public string Value { get; }
	}

	[MessagePackObject]
	public class BlipExtraFieldTimestampUTCValue : BlipExtraFieldValue
	{
		public BlipExtraFieldTimestampUTCValue(string key, DateTime value)
			: base(key)
		{
			Value = value;
		}

		[Key(1)]
		public DateTime Value { get; }
	}
}
