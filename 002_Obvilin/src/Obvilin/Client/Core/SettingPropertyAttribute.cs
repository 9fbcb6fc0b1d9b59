using System;

namespace Obvilin.Client.Core {
	/// <summary>
	/// Marks a property of the live settings that is stored under its own name in the Settings table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class SettingPropertyAttribute : Attribute {
	}
}
