/*
 * Lets a visitor walk the RequirementsConfigurationRoot group of the client model. This leaf
 * group's data is two string-keyed collections held in its ValueHolder: RequiredCapabilities of
 * RequiredCapability items and AdditionalCapabilities of AdditionalCapability items. The
 * navigation methods report no subgroups. The two property methods cast the incoming group first
 * and return without visiting anything when it is some other group type. Both property methods
 * build the same lens for a given property, so a full visit and a targeted visit of one name
 * present that collection identically.
 */
using Obvilin.BlipData.ObvilinService;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
	/// <summary>
	/// BLIP client-side visitor dispatcher for blip metadata model group RequirementsConfigurationRoot.
	/// </summary>
	internal class RequirementsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// Holds no fields, so this one instance is shared by every caller, including any parent
		/// dispatcher that pairs it with a RequirementsConfigurationRoot.
		/// </summary>
		public static RequirementsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new RequirementsConfigurationRootVisitorDispatcher();

		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			var castGroup = currentGroup as RequirementsConfigurationRoot;
			
			if (castGroup != null)
			{
			}
			// The group declares no subgroups here, so every lookup ends with null regardless of
			// the name passed.
			return null;
		}

		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			var castGroup = currentGroup as RequirementsConfigurationRoot;
			if (castGroup != null)
			{
			}
			// An empty sequence, whether or not currentGroup is a RequirementsConfigurationRoot.
			yield break;
		}

		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var castGroup = currentGroup as RequirementsConfigurationRoot;
			if (castGroup != null)
			{
				// RequiredCapabilities is visited before AdditionalCapabilities. The property name
				// given to the lens and the key used to fetch the collection from ValueHolder are
				// the same string, so renaming one without the other would pair the lens name with
				// a different collection.
				propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, Obvilin.BlipData.Common.RequiredCapability, string>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<RequirementsConfigurationRoot, Obvilin.BlipData.Common.RequiredCapability, string>.Create(castGroup, "RequiredCapabilities", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.RequiredCapability, string>("RequiredCapabilities")), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, Obvilin.BlipData.Common.AdditionalCapability, string>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<RequirementsConfigurationRoot, Obvilin.BlipData.Common.AdditionalCapability, string>.Create(castGroup, "AdditionalCapabilities", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.AdditionalCapability, string>("AdditionalCapabilities")), values);
			}
		}

		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var castGroup = currentGroup as RequirementsConfigurationRoot;
			if (castGroup != null)
			{
				// Exact, case-sensitive match. "RequiredCapabilities" visits one collection and
				// returns, and "AdditionalCapabilities" visits the other. Any other name, or a
				// null name, leaves the visitor uncalled.
				if (propertyName == "RequiredCapabilities")
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, Obvilin.BlipData.Common.RequiredCapability, string>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<RequirementsConfigurationRoot, Obvilin.BlipData.Common.RequiredCapability, string>.Create(castGroup, "RequiredCapabilities", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.RequiredCapability, string>("RequiredCapabilities")), values);
					return;
				}
				if (propertyName == "AdditionalCapabilities")
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, Obvilin.BlipData.Common.AdditionalCapability, string>(currentGroup, castGroup, LensPropShapeKeyedCollectionIncrementalUpdates<RequirementsConfigurationRoot, Obvilin.BlipData.Common.AdditionalCapability, string>.Create(castGroup, "AdditionalCapabilities", castGroup.ValueHolder.GetKeyedCollection<Obvilin.BlipData.Common.AdditionalCapability, string>("AdditionalCapabilities")), values);
					return;
				}
			}
		}
	}
}
