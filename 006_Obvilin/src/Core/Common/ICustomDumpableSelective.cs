using System.Text;

namespace Obvilin.Core.Common
{
	public enum CustomDumpSelectiveAction : byte
	{
		/// <summary>
		/// Default is 0, so an unset value falls back to normal dumping of the property.
		/// </summary>
		Default = 0,
		DumpedCustom,
		Skip,
	}

	public interface ICustomDumpableSelective
	{
		/// <summary>
		/// Asked per property: Skip leaves it out and DumpedCustom routes it to
		/// DoCustomDumpPropertyOfObject.
		/// </summary>
		CustomDumpSelectiveAction ShouldDumpPropertyOfObject(string propName, ICustomDumpableContext context);
		void DoCustomDumpPropertyOfObject(StringBuilder sb, string propName,  ICustomDumpableContext context);
	}


	public interface ICustomDumpableContext
	{
		/// <summary>
		/// PeekInfo reads a value set by PushInfo without removing it.
		/// </summary>
		string PeekInfo(string key);
		void PushInfo(string key, string value);

		/// Dumps an object, with an optional property name. Use this instead of adding "this.Prop" in dump implementations if possible,
		///  because a custom dumpable can choose to append its own context,
		///  or perform some other action, like mirror the object
		void DumpObject(object obj, string propName = null);
	}
}
