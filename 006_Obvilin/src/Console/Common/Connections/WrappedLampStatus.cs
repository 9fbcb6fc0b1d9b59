/*
 * Holds a lamp color and text as an immutable value that compares by both fields and builds a
 * LampStatusInfo on request for string conversion and dumping.
 */
namespace Obvilin.Console.Common.Connections
{
	using System;
	using Core.Common;

	public struct WrappedLampStatus:
		ILampStatus,
		IWithStringValue,
		IEquatable<WrappedLampStatus>,
		ICustomDumpable
	{
		#region Fields

		private readonly StatusColor _color;
		private readonly String _text;
		#endregion

		#region Public Methods

		public WrappedLampStatus(StatusColor color, String text)
		{
			this._color = color;
			this._text = text;
		}

		/// <summary>
		/// Text uses string ==, an ordinal comparison that treats two null texts as equal.
		/// </summary>
		public bool Equals(WrappedLampStatus other) =>
			_color == other._color &&
			_text == other._text;
		public override bool Equals(object obj) =>
			obj is WrappedLampStatus b &&
			this.Equals(b);
		/// <summary>
		/// Combines the same two fields Equals compares, so equal values hash alike.
		/// </summary>
		public override int GetHashCode() =>
			HashCode.Combine(_color, _text);

		/// <summary>
		/// Formatting comes from LampStatusInfo, not from this struct.
		/// </summary>
		public override String ToString() => GetLampStatus().ToString();

		public void Dump(System.Text.StringBuilder sb, ICustomDumpableContext context)
		{
			context.DumpObject(GetLampStatus(), null);
		}
		#endregion
		#region static

		public static bool operator ==(WrappedLampStatus left, WrappedLampStatus right) => left.Equals(right);
		public static bool operator !=(WrappedLampStatus left, WrappedLampStatus right) => !(left == right);
		#endregion
		#region ILampStatus Implementation

		/// <summary>
		/// Builds a new LampStatusInfo on each call; nothing is cached.
		/// </summary>
		public LampStatusInfo GetLampStatus() => new LampStatusInfo(_color, _text);
		#endregion
		#region IWithStringValue Implementation
		public String TextValue => this._text;
		#endregion
	}
}
