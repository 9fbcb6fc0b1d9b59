/*
 * Turns blacklist entries from a provider into ban instructions for the blocking system. The
 * provider is started with a nested listener that passes new entry arrays back, supplies the
 * detector service's cancellation token and sends log messages to wLog2. Each incoming array is
 * converted, sorted and compared with the stored set. Only a real change replaces the set, raises
 * the changed event and asks the detector service to reload state. Event handlers are added and
 * removed without locks through compare-exchange loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilin.Client;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;

internal sealed class BlacklistBlockSync : IBlockingNotifier, IBlockingClient
{
	public BlacklistBlockSync(IBlacklistBlockProvider provider, IDetectorService glue)
	{
		m_provider = provider;
		m_bicob_Delegator = glue;
		m_objProviderLog = new BlacklistListener(this);
		// The event args are built on the first raise and reused for every later notification.
		m_objBlacklistWrapper = new Lazy<PayloadEventArgs>(() => new PayloadEventArgs(this));
	}
	public bool IsEnabled() { return m_provider.CanRunInEnvironment; }

	public void Acknowledge()
	{
		// Until the provider sends a list, GetBans returns the shared empty array.
		m_provider.Start(m_objProviderLog);
	}

	private readonly BlacklistListener m_objProviderLog;
	private sealed class BlacklistListener : IBlacklistListener, IProviderLog
	{
		private readonly BlacklistBlockSync m_objOwner;
		public BlacklistListener(BlacklistBlockSync objOwner)
		{
			m_objOwner = objOwner;
		}
		void IBlacklistListener.SetBlacklist(BlacklistProviderBlockEntry[] arrayEntries) { m_objOwner.f_Set_Blacklist(arrayEntries); }
		System.Threading.CancellationToken IProviderLog.CancellationToken { get { return m_objOwner.m_bicob_Delegator.GetCancellationToken(); } }
		void IProviderLog.Log(string strMessage, bool boolIsError)
		{
			// Error messages log at level 5, all others at level 0.
			int intLogLevel = boolIsError ? 5 : 0;
			wLog2.Log(string.Format("[Blacklist\\{0}] {1}", m_objOwner.m_provider.FriendlyProviderName, strMessage), intLogLevel);
		}
	}

	public BanInstruction[] GetBans()
	{
		return m_banninginstrucObjBlacklist;
	}

	private BanInstruction[] m_banninginstrucObjBlacklist = objBLACKLIST_EMPTY;
	private static readonly BanInstruction[] objBLACKLIST_EMPTY = new BanInstruction[0];
	private void f_Set_Blacklist(BlacklistProviderBlockEntry[] arrayBlacklistEntries)
	{
		// A null array from the provider becomes the shared empty array. Each entry gets the fixed
		// distant expiry date and one condition tagged with the provider name. A blank description
		// adds no details dictionary.
		BanInstruction[] objNewBlacklist = arrayBlacklistEntries == null ? objBLACKLIST_EMPTY : arrayBlacklistEntries
			.Select(objEntry => new BanInstruction(
				objEntry.Range,
				BlacklistConstants.BlacklistDistantDate,
				false,
				true,
				new[] { new BlockCondition(
					m_provider.ProviderName,
					objEntry.Description,
					string.IsNullOrWhiteSpace(objEntry.Description) ? null : new Dictionary<string, string> { { "wlfsKey_Description", objEntry.Description } },
					null
				) }
			)).OrderBy(objBan => objBan.StableDescription).ToArray()
		;

		// Sorting by StableDescription above makes this check independent of the provider's entry
		// order. When the lists are equal, no event is raised and no reload happens.
		if (m_banninginstrucObjBlacklist.SequenceEqual(objNewBlacklist)) return;
		m_banninginstrucObjBlacklist = objNewBlacklist;

		RaiseBlacklistChanged();
		m_bicob_Delegator.ReloadState();
	}
	protected void RaiseBlacklistChanged()
	{
		// Copying to a local means a concurrent remove cannot turn the field null between the
		// check and the call.
		var objHandler = m_objBlacklistChanged;
		if (objHandler != null)
		{
			objHandler(this, m_objBlacklistWrapper.Value);
		}
	}

	private System.EventHandler<PayloadEventArgs> m_objBlacklistChanged;
	public void AddStatusChangedHandler(System.EventHandler<PayloadEventArgs> objHandler)
	{
		System.EventHandler<PayloadEventArgs> objCurrent = m_objBlacklistChanged;
		System.EventHandler<PayloadEventArgs> objExpected;
		do
		{
			objExpected = objCurrent;
			var objCombined = (System.EventHandler<PayloadEventArgs>)Delegate.Combine(objExpected, objHandler);
			// If another thread changed the field since it was read, the loop retries with the new
			// value, so a concurrent add or remove is not lost.
			objCurrent = Interlocked.CompareExchange(ref m_objBlacklistChanged, objCombined, objExpected);
		} while (objCurrent != objExpected);
	}
	public void RemoveStatusChangedHandler(System.EventHandler<PayloadEventArgs> objHandler)
	{
		System.EventHandler<PayloadEventArgs> objCurrent = m_objBlacklistChanged;
		System.EventHandler<PayloadEventArgs> objExpected;
		do
		{
			objExpected = objCurrent;
			var objRemaining = (System.EventHandler<PayloadEventArgs>)Delegate.Remove(objExpected, objHandler);
			objCurrent = Interlocked.CompareExchange(ref m_objBlacklistChanged, objRemaining, objExpected);
		} while (objCurrent != objExpected);
	}

	public string ProviderName
	{
		get { return m_provider.ProviderName; }
	}

	public FormattedCondition GetFormattedCondition(RBlockCondition objRCondition)
	{
		// Conditions from other providers return null and are left unformatted here.
		if (objRCondition.ProviderName != m_provider.ProviderName) return null;
		return ConditionFormatting.FormatBlacklistCondition(objRCondition, m_provider.FriendlyProviderName, false);
	}

	private readonly IBlacklistBlockProvider m_provider;
	private readonly IDetectorService m_bicob_Delegator;
	private readonly Lazy<PayloadEventArgs> m_objBlacklistWrapper;
}
