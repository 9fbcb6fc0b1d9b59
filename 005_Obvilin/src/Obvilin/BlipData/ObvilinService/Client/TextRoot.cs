/*
 * Root data group holding TranslationString entries in a collection keyed by long. It reports
 * TranslationString as its only subgroup type and no child groups, and hands traversal to the
 * shared TextRootVisitorDispatcher.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
	public class TextRoot : IBlipDataGroup, IBlipRootGroup
	{
		public BlipClientKeyedCollection<TranslationString, long> TranslationStrings { get; } = new BlipClientKeyedCollection<TranslationString, long>();

		IEnumerable<string> IBlipDataGroup.GetResourceNames()
		{
			// The resource name and resource key are the same single fixed value.
			yield return "1.0.0";
		}

		IEnumerable<string> IBlipDataGroup.GetResourceKeys()
		{
			yield return "1.0.0";
		}

		IEnumerable<IBlipDataGroup> IBlipDataGroup.GetChildGroups()
		{
			// Translation strings are held in the collection, not returned as child groups.
			return Array.Empty<IBlipDataGroup>();
		}

		IEnumerable<Type> IBlipDataGroup.GetSubGroupTypes()
		{
			yield return typeof(TranslationString);
		}

		IBlipDataGroup IBlipDataGroup.CreateInstance2()
		{
			// Gives a fresh, empty root, with nothing from this instance carried over.
			return new TextRoot();
		}

		bool IBlipDataGroup.IsSpecialGroup()
		{
			return false;
		}

		public IBlipDataGroupVisitorDispatcher VisitorDispatcher => TextRootVisitorDispatcher.VisitorDispatcher;
	}
}
