/*
 * Turns the block entries that a blacklist provider pushes into ban instructions for the detector
 * engine. The constructor builds a private Listener, and Start hands it to the provider. From then
 * on, each SetBlacklist call from the provider goes through UpdateRules. UpdateRules rebuilds the
 * instruction array and, only when the new array differs from the stored one, stores it, raises
 * Activity and notifies the engine environment. GetInstructions returns the last stored array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;

namespace Obvilin.Client
{
	internal class BlacklistDetector : IDetectorEngineBlacklistBased
	{
		/// <summary>
		/// One shared empty array serves as the starting instruction set and as the result for a
		/// null entry list, so GetInstructions never returns null.
		/// </summary>
		private static readonly BanInstruction[] _emptyBans = new BanInstruction[0];

		private readonly IBlacklistBlockProvider _blacklistBlockProvider;
		private readonly Listener _listener;
		private BanInstruction[] _currentInstructions = _emptyBans;
		private IDetectorEngineEnvironment _engineEnvironment;
		/// <summary>
		/// Built lazily on the first Activity raise and reused for every raise after that.
		/// </summary>
		private Lazy<DetectorActivityEventArgs> _thisDetectorActivityEventArgsLazy;


		private void UpdateRules(BlacklistProviderBlockEntry[] newestEntries)
		{
			System.Func<Dictionary<string,string>, BlacklistProviderBlockEntry, Dictionary<string, string>> decorateWithRadarExpiration = (d, entry) =>
			{
				return d;
			};

			// Each entry becomes one ban ending at the blacklist's distant date, with a single
			// condition that carries the provider name and, when the description is not blank, a
			// dictionary holding it. Sorting by description gives a fixed order, so the same
			// entries listed in a different order, for example "b","a" against "a","b", build the
			// same sequence.
			var newInstructions = newestEntries == null ? _emptyBans : newestEntries.Select(b => new BanInstruction(b.Range, BlacklistConstants.BlacklistDistantDate, false, true, new BlockCondition[]
			{
				new BlockCondition(_blacklistBlockProvider.ProviderName, b.Description, decorateWithRadarExpiration(string.IsNullOrWhiteSpace(b.Description) ? null : new Dictionary<string, string> { { "Description", b.Description } }, b), null)
			})).OrderBy(bi => bi.GetDescription()) .ToArray();

			// A repeat of the same blacklist stops here, so neither Activity nor the environment
			// notification fires.
			if (newInstructions.SequenceEqual(_currentInstructions)) return;
			// Stored before the notifications, so handlers that call GetInstructions see the new
			// array.
			_currentInstructions = newInstructions;
			FireActivity();
			_engineEnvironment.FireBlacklistDetectorChange();
		}

		public BlacklistDetector(IBlacklistBlockProvider blacklistBlockProvider, IDetectorEngineEnvironment engineEnvironment)
		{
			_blacklistBlockProvider = blacklistBlockProvider;
			_engineEnvironment = engineEnvironment;
			_listener = new Listener(this);
			_thisDetectorActivityEventArgsLazy = new Lazy<DetectorActivityEventArgs>(() => new DetectorActivityEventArgs(this));
		}

		protected void FireActivity()
		{
			var eh = Activity;
			if (eh != null)
			{
				eh(this, _thisDetectorActivityEventArgsLazy.Value);
			}
		}

		public event System.EventHandler<DetectorActivityEventArgs> Activity;

		public bool CanRunInEnvironment()
		{
			return _blacklistBlockProvider.CanRunInEnvironment;
		}

		public void Start()
		{
			_blacklistBlockProvider.Start(_listener);
		}

		public BanInstruction[] GetInstructions()
		{
			return _currentInstructions;
		}

		public string BlockConditionProviderName { get { return _blacklistBlockProvider.ProviderName; } }
		public FormattedCondition AttemptFormatBlockCondition(RBlockCondition blockCondition)
		{
			// A null result means that this detector does not format conditions from other
			// providers.
			if (blockCondition.ProviderName != _blacklistBlockProvider.ProviderName) return null;
			return ConditionFormatting.FormatBlacklistCondition(blockCondition, _blacklistBlockProvider.FriendlyProviderName, false);
		}

		private class Listener : IBlacklistListener
		{
			private readonly BlacklistDetector _engine;

			public Listener(BlacklistDetector engine)
			{
				_engine = engine;
			}

			public void SetBlacklist(BlacklistProviderBlockEntry[] allEntries)
			{
				_engine.UpdateRules(allEntries);
			}

			public CancellationToken CancellationToken
			{
				// Providers get the engine environment's cancellation token through the listener.
				get { return _engine._engineEnvironment.CancellationToken; }
			}

			public void Log(string log, bool important)
			{
				// Important messages log at FireDetector level and the rest at DetectionDetail,
				// each prefixed with the provider's friendly name.
				var level = important ? LogLevel.FireDetector : LogLevel.DetectionDetail;
				wLog2.Log(string.Format(@"Blacklist {0}: {1}", _engine._blacklistBlockProvider.FriendlyProviderName, log), level);
			}
		}
	}
}
