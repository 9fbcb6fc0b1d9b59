/*
 * Defines three client-side group roots whose typed properties read and write named values through
 * a value holder instead of through fields of their own. Each property getter builds a fresh
 * wrapper keyed by the property's name, so that name string is the only link between a property
 * and its slot in the holder. Each root also describes itself through IHasGroupPath: the names it
 * contains, its nested groups, the extra shapes its values use, a way to make an empty instance,
 * and whether it may be used during setup. A visitor dispatcher, taken from a static member of a
 * companion type, is exposed for walking each root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

#pragma warning disable 162
#pragma warning disable 219
#pragma warning disable 414
#pragma warning disable 1591

namespace Obvilin.BlipData.ObvilinService.Client
{
	/// <summary>
	/// Root for startup, service and engine state, blocking providers and upgrade options, and the
	/// only one of the three roots here that reports related shapes.
	/// </summary>
	public class OperationsBasicRoot : IHasGroupPath, IHasValueHolder
	{
		public ICurrentValue<DateTime?> LatestStartTime
		{
			get
			{
				// A new wrapper is made on every read and holds only the name and the holder
				// reference, so nothing is cached in this class; the name passed here must match
				// the one listed in EnumerateSubItems and EnumerateProperties.
				return new UntypedPropertyWrapper<DateTime?>("" + "LatestStartTime", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<string> SetupPhase
		{
			get
			{
				return new UntypedPropertyWrapper<string>("" + "SetupPhase", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<string> OngoingUpgradeStatusID
		{
			get
			{
				return new UntypedPropertyWrapper<string>("" + "OngoingUpgradeStatusID", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<bool?> RunningAsService
		{
			get
			{
				return new UntypedPropertyWrapper<bool?>("" + "RunningAsService", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<bool?> EngineStarted
		{
			get
			{
				return new UntypedPropertyWrapper<bool?>("" + "EngineStarted", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<string> ActiveBlockingProvider
		{
			get
			{
				return new UntypedPropertyWrapper<string>("" + "ActiveBlockingProvider", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		/// <summary>
		/// Collection properties follow the same pattern as the value wrappers: each read builds a
		/// new string-keyed collection over the same holder, addressed by this name.
		/// </summary>
		public BlipClientKeyedCollection<Obvilin.BlipData.Common.AvailableBlockingProvider, string> AvailableBlockingProviders
		{
			get
			{
				return new BlipClientKeyedCollection<Obvilin.BlipData.Common.AvailableBlockingProvider, string>("" + "AvailableBlockingProviders", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<string> SpecialModes
		{
			get
			{
				return new UntypedPropertyWrapper<string>("" + "SpecialModes", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<string> DesiredAccountWideName
		{
			get
			{
				return new UntypedPropertyWrapper<string>("" + "DesiredAccountWideName", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<bool?> RDPSpecialDetectionAvailable
		{
			get
			{
				return new UntypedPropertyWrapper<bool?>("" + "RDPSpecialDetectionAvailable", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public BlipClientKeyedCollection<Obvilin.BlipData.Common.AvailableUpgradeOption, string> AvailableUpgradeOptions
		{
			get
			{
				return new BlipClientKeyedCollection<Obvilin.BlipData.Common.AvailableUpgradeOption, string>("" + "AvailableUpgradeOptions", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<Obvilin.BlipData.Common.StartedUpgradeOption> StartedUpgradeOption
		{
			get
			{
				return new UntypedPropertyWrapper<Obvilin.BlipData.Common.StartedUpgradeOption>("" + "StartedUpgradeOption", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure> AttemptedUpgradeOptionFailure
		{
			get
			{
				return new UntypedPropertyWrapper<Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure>("" + "AttemptedUpgradeOptionFailure", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<bool?> SupportsUpgrading
		{
			get
			{
				return new UntypedPropertyWrapper<bool?>("" + "SupportsUpgrading", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		GroupPath IHasGroupPath.GroupPath
		{
			get;
		}
		/// <summary>
		/// Lists every name the root exposes, in declaration order; adding or renaming a property
		/// means editing this list, EnumerateProperties and the getter's name string together,
		/// since nothing ties them at compile time.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "" + "LatestStartTime";
			yield return "" + "SetupPhase";
			yield return "" + "OngoingUpgradeStatusID";
			yield return "" + "RunningAsService";
			yield return "" + "EngineStarted";
			yield return "" + "ActiveBlockingProvider";
			yield return "" + "AvailableBlockingProviders";
			yield return "" + "SpecialModes";
			yield return "" + "DesiredAccountWideName";
			yield return "" + "RDPSpecialDetectionAvailable";
			yield return "" + "AvailableUpgradeOptions";
			yield return "" + "StartedUpgradeOption";
			yield return "" + "AttemptedUpgradeOptionFailure";
			yield return "" + "SupportsUpgrading";
		}
		
		/// <summary>
		/// Returns the same fourteen names as EnumerateSubItems, because every item in this root is
		/// a plain property or keyed collection and none is a nested group.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "" + "LatestStartTime";
			yield return "" + "SetupPhase";
			yield return "" + "OngoingUpgradeStatusID";
			yield return "" + "RunningAsService";
			yield return "" + "EngineStarted";
			yield return "" + "ActiveBlockingProvider";
			yield return "" + "AvailableBlockingProviders";
			yield return "" + "SpecialModes";
			yield return "" + "DesiredAccountWideName";
			yield return "" + "RDPSpecialDetectionAvailable";
			yield return "" + "AvailableUpgradeOptions";
			yield return "" + "StartedUpgradeOption";
			yield return "" + "AttemptedUpgradeOptionFailure";
			yield return "" + "SupportsUpgrading";
		}
		
		/// <summary>
		/// No nested groups, so any walk over sub-groups ends at this root.
		/// </summary>
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return System.Linq.Enumerable.Empty<IHasGroupPath>();
		}
		
		/// <summary>
		/// Names the four Common types used as collection element or value types above, yielded
		/// lazily in the same order as the properties that use them.
		/// </summary>
		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			yield return typeof(Obvilin.BlipData.Common.AvailableBlockingProvider);
			yield return typeof(Obvilin.BlipData.Common.AvailableUpgradeOption);
			yield return typeof(Obvilin.BlipData.Common.StartedUpgradeOption);
			yield return typeof(Obvilin.BlipData.Common.AttemptedUpgradeOptionFailure);
		}
		
		/// <summary>
		/// Returns a new, separate instance built by the parameterless constructor; it does not
		/// share this instance's holder, because each instance has its own backing field for it.
		/// </summary>
		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new OperationsBasicRoot();
		}
		
		/// <summary>
		/// Reports true here, unlike LicenseBasicRoot, which reports false.
		/// </summary>
		bool IHasGroupPath.AllowedDuringSetup
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// The holder that every property wrapper and keyed collection in this class reads through,
		/// reached by casting this to IHasValueHolder because the implementation is explicit.
		/// </summary>
		IValueHolder IHasValueHolder.ValueHolder
		{
			get;
		}
		
		/// <summary>
		/// Returns the companion type's static dispatcher rather than one built per instance, so
		/// all instances share it.
		/// </summary>
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher
		{
			get
			{
				return OperationsBasicRootVisitorDispatcher.VisitorDispatcher;
			}
		}
	}
	
	/// <summary>
	/// Root for the license token, account, status, license server reachability and a run-until
	/// time, built with the same wrapper pattern as OperationsBasicRoot.
	/// </summary>
	public class LicenseBasicRoot : IHasGroupPath, IHasValueHolder
	{
		public ICurrentValue<string> CurrentLicenseToken
		{
			get
			{
				return new UntypedPropertyWrapper<string>("" + "CurrentLicenseToken", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<Guid?> AccountID
		{
			get
			{
				return new UntypedPropertyWrapper<Guid?>("" + "AccountID", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<Obvilin.BlipData.Common.LicenseStatus> LicenseStatus
		{
			get
			{
				return new UntypedPropertyWrapper<Obvilin.BlipData.Common.LicenseStatus>("" + "LicenseStatus", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<bool?> ProblemReachingLicenseServer
		{
			get
			{
				return new UntypedPropertyWrapper<bool?>("" + "ProblemReachingLicenseServer", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<DateTime?> AllowRunningUntil
		{
			get
			{
				return new UntypedPropertyWrapper<DateTime?>("" + "AllowRunningUntil", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		GroupPath IHasGroupPath.GroupPath
		{
			get;
		}
		/// <summary>
		/// The same five names in the same order as the getters; keep this list in step with
		/// EnumerateProperties.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "" + "CurrentLicenseToken";
			yield return "" + "AccountID";
			yield return "" + "LicenseStatus";
			yield return "" + "ProblemReachingLicenseServer";
			yield return "" + "AllowRunningUntil";
		}
		
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "" + "CurrentLicenseToken";
			yield return "" + "AccountID";
			yield return "" + "LicenseStatus";
			yield return "" + "ProblemReachingLicenseServer";
			yield return "" + "AllowRunningUntil";
		}
		
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return System.Linq.Enumerable.Empty<IHasGroupPath>();
		}
		
		/// <summary>
		/// Returns an empty sequence; unlike OperationsBasicRoot, this root lists no related
		/// shapes.
		/// </summary>
		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			return System.Linq.Enumerable.Empty<Type>();
		}
		
		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new LicenseBasicRoot();
		}
		
		/// <summary>
		/// The only root of the three that reports false here.
		/// </summary>
		bool IHasGroupPath.AllowedDuringSetup
		{
			get
			{
				return false;
			}
		}
		
		IValueHolder IHasValueHolder.ValueHolder
		{
			get;
		}
		
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher
		{
			get
			{
				return LicenseBasicRootVisitorDispatcher.VisitorDispatcher;
			}
		}
	}
	
	/// <summary>
	/// Root for node and environment IDs, identity certificates and the update channel, built the
	/// same way as the other two roots.
	/// </summary>
	public class NodeIdentityBasicRoot : IHasGroupPath, IHasValueHolder
	{
		public ICurrentValue<Guid?> NodeID
		{
			get
			{
				return new UntypedPropertyWrapper<Guid?>("" + "NodeID", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<Obvilin.BlipData.Common.IdentityCertificates> IdentityCertificates
		{
			get
			{
				return new UntypedPropertyWrapper<Obvilin.BlipData.Common.IdentityCertificates>("" + "IdentityCertificates", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<Guid?> EnvironmentID
		{
			get
			{
				return new UntypedPropertyWrapper<Guid?>("" + "EnvironmentID", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		public ICurrentValue<string> UpdateChannel
		{
			get
			{
				return new UntypedPropertyWrapper<string>("" + "UpdateChannel", ((IHasValueHolder)this).ValueHolder);
			}
		}
		
		GroupPath IHasGroupPath.GroupPath
		{
			get;
		}
		/// <summary>
		/// Four names matching the getters above, repeated in EnumerateProperties.
		/// </summary>
		IEnumerable<string> IHasGroupPath.EnumerateSubItems()
		{
			yield return "" + "NodeID";
			yield return "" + "IdentityCertificates";
			yield return "" + "EnvironmentID";
			yield return "" + "UpdateChannel";
		}
		
		IEnumerable<string> IHasGroupPath.EnumerateProperties()
		{
			yield return "" + "NodeID";
			yield return "" + "IdentityCertificates";
			yield return "" + "EnvironmentID";
			yield return "" + "UpdateChannel";
		}
		
		IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
		{
			return System.Linq.Enumerable.Empty<IHasGroupPath>();
		}
		
		IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
		{
			return System.Linq.Enumerable.Empty<Type>();
		}
		
		IHasGroupPath IHasGroupPath.CreateClean()
		{
			return new NodeIdentityBasicRoot();
		}
		
		/// <summary>
		/// Reports true, as OperationsBasicRoot does.
		/// </summary>
		bool IHasGroupPath.AllowedDuringSetup
		{
			get
			{
				return true;
			}
		}
		
		IValueHolder IHasValueHolder.ValueHolder
		{
			get;
		}
		
		public IBlipDataGroupVisitorDispatcher VisitorDispatcher
		{
			get
			{
				// The shared static dispatcher from this root's own companion type, not the one
				// used by either of the other two roots.
				return NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher;
			}
		}
	}
}
