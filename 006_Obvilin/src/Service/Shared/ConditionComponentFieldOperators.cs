using System;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace Obvilin.Service.Shared
{
	/// <summary>
	/// None means the component is not combined with another.
	/// </summary>
	public enum ConditionComponentCompositeMode : byte
	{
		And,
		Or,
		None
	}

	public enum ConditionComponentFieldOperator
	{
		//All

		Equals,

		//Stringish (and maybe JToken if you want an easy way to access fields in there), with options:
		//None, Invert (NOT), StringCaseInsensitive, StringTrimWhitespace

		StringStartsWith,
		StringContains,
		StringEndsWith,

		//Timeish

		GreaterThanOrEquals,
		GreaterThan,
		LessThan,
		LessThanOrEquals,

		//Networky

		StringIPAddressContainedRange,

		//When typeof(TSubcriteria) != typeof(TFieldValue), and instead is SomeModel, where component locates with fieldValue.PropertyExists(conversionRule.TargetField). type==SomeModel gets compared with SomeModel.
		MultiIsOneOf,

		//Sometime flags. Which are basically bools already.
		IsNull
	}

	/// <summary>
	/// Flag bits overlap by design: the meaning of 2, 4 and 8 depends on the field type being
	/// compared, so for example StringCaseInsensitive and DateTimeTimeOnly are both 2. Only Invert
	/// keeps one meaning for every type.
	/// </summary>
	[Flags]
	public enum ConditionComponentFieldOperatorFlags : byte
	{
		None					= 0b00000000,
		Invert					= 0b00000001,

		//We number these both 2,4,8, because we can OVERLAP them in the switch randomly based on the CompositeMode where the condition component is being evaluated!
		TypeSpecific1 = 0b00000010, //StringCaseInsensitive, DateTimeTimeOnly, LongWeekdayQuery
		TypeSpecific2 = 0b00000100, //StringTrimWhitespace, DateTimeDateOnly, LongMonthQuery
		/// <summary>
		/// No string or long meaning is given for bit 8.
		/// </summary>
		TypeSpecific3 = 0b00001000, //DateTimeSecondPrecision

		StringCaseInsensitive	= 0b00000010,
		StringTrimWhitespace	= 0b00000100,

		DateTimeTimeOnly		= 0b00000010,
		DateTimeDateOnly		= 0b00000100,
		DateTimeSecondPrecision	= 0b00001000,

		LongWeekdayQuery		= 0b00000010,
		LongMonthQuery			= 0b00000100,
	}
}
