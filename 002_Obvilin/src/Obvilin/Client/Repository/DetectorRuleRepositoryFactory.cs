/*
 * Builds rule repositories on top of a local database context that is opened by invoking the
 * RepositoryFactory delegate, and also offers direct create, edit, reorder and delete calls for
 * SQL logon rules. NonSpecificRepository keeps the rules of one detector type as database rows and
 * converts each row to an IDetectorRule and back, storing the criteria as XML scope info.
 * SpecificRepository wraps it and converts to and from TRule through the DetectorInfoAdapter. Each
 * operation opens its own context and disposes it before returning, so no context is shared
 * between calls. Removing a rule moves every larger priority down by one, so the remaining
 * priorities have no gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Repository
{
	public class DetectorRuleRepositoryFactory
	{
		private readonly RepositoryFactory _repositoryFactory;

		public DetectorRuleRepositoryFactory(RepositoryFactory repositoryFactory)
		{
			// The factory is the only source of database contexts for every repository made here,
			// so a null value is rejected at construction.
			_repositoryFactory = repositoryFactory ?? throw new ArgumentNullException("repositoryFactory");
		}

		/// <summary>
		/// Each call builds a new untyped repository for the adapter's detector type and wraps it
		/// in a typed one; repositories keep no cache, so two calls give independent objects over
		/// the same rows.
		/// </summary>
		internal IDetectorRuleRepository<TRule, TObservation> GetRepository<TRule, TObservation>(DetectorInfoAdapter<TRule, TObservation> info)
			where TRule : BaseRule, new()
			where TObservation : BaseObservation, new()
		{
			var nonSpecificRepository = new NonSpecificRepository(info.DetectorType, _repositoryFactory, info.ObservationType, info.RuleCriteriaFields);
			return new SpecificRepository<TRule, TObservation>(info, nonSpecificRepository);
		}

		internal IRuleRepository GetNonSpecificRepository<TRule, TObservation>(DetectorInfoAdapter<TRule, TObservation> info)
			where TRule : BaseRule, new()
			where TObservation : BaseObservation, new()
		{
			var nonSpecificRepository = new NonSpecificRepository(info.DetectorType, _repositoryFactory, info.ObservationType, info.RuleCriteriaFields);
			return nonSpecificRepository;
		}

		/// <summary>
		/// Same result as the generic overload, for callers that have only the detector type,
		/// observation type and criteria fields and no adapter.
		/// </summary>
		internal IRuleRepository GetNonSpecificRepository(String detectorType, string observationType, IEnumerable<DetectorExtraFieldInfo> ruleCriteriaFields)
		{
			var nonSpecificRepository = new NonSpecificRepository(detectorType, _repositoryFactory, observationType, ruleCriteriaFields);
			return nonSpecificRepository;
		}

		/// <summary>
		/// Stores rules as LocalDatabase.DetectorRule rows whose DetectorType equals _detectorType,
		/// so several detectors share one table without seeing each other's rows.
		/// </summary>
		private class NonSpecificRepository : IRuleRepository
		{
			private readonly string _detectorType;
			private readonly RepositoryFactory _factory;
			private string _observationType;
			/// <summary>
			/// Passed to every rule built by TranslateRule so that its criteria know which extra
			/// fields exist.
			/// </summary>
			private IEnumerable<DetectorExtraFieldInfo> _ruleFields;

			public NonSpecificRepository(string detectorType, RepositoryFactory factory, string observationType, IEnumerable<DetectorExtraFieldInfo> ruleCriteriaFields)
			{
				this._detectorType = detectorType;
				this._factory = factory;
				this._observationType = observationType;
				this._ruleFields = ruleCriteriaFields;
			}

			public string DetectorType
			{
				get { return this._detectorType; }
			}

			public string ObservationType
			{
				get { return this._observationType; }
			}

			/// <summary>
			/// The second argument builds a new query filtered by detector type each time it is
			/// called. The callback runs synchronously inside the using block, so results must be
			/// materialized with Any, Max or ToArray before the context is disposed.
			/// </summary>
			private void WithDB(Action<ObvilinLocalDBContext, Func<IQueryable<LocalDatabase.DetectorRule>>> rulesAction)
			{
				using (var db = _factory())
				{
					rulesAction(db, () => db.DetectorRules.Where(dr => dr.DetectorType == _detectorType));
				}
			}

			public bool HasAnyActiveRules
			{
				get
				{
					bool hasActiveRules = false;
					WithDB((db, det) => { hasActiveRules = det().Any(dr => dr.Enabled); });
					return hasActiveRules;
				}
			}

			public Tuple<Guid, IDetectorRule>[] GetAllRules()
			{
				LocalDatabase.DetectorRule[] detectorRules = null;
				WithDB((db, det) => { detectorRules = det().ToArray(); });
				// Rows were copied into an array while the context was open, so they are converted
				// here after it has been disposed; each row keeps its database id.
				return detectorRules.Select(dr => Tuple.Create(dr.DetectorRuleID, this.TranslateRule(dr))).ToArray();
			}

			private IDetectorRule TranslateRule(LocalDatabase.DetectorRule dr)
			{
				// Durations are stored as whole minutes, so a stored TriggerDurationMinutes of 15
				// becomes a 15-minute TimeSpan.
				var rule = new DetectorRule(dr.RuleName, dr.Priority, dr.Enabled, TimeSpan.FromMinutes(dr.TriggerDurationMinutes), dr.TriggerOccurrences, TimeSpan.FromMinutes(dr.LockoutDurationMinutes), this._observationType, this._ruleFields);
				rule.Criteria.PopulateFromXElement(_detectorType, dr.ScopeInfo);
				return rule;
			}

			private void UpdateDatabaseRule(IDetectorRule specificRule, LocalDatabase.DetectorRule databaseRule)
			{
				databaseRule.RuleName = specificRule.Name;
				databaseRule.Priority = specificRule.Priority;
				databaseRule.Enabled = specificRule.IsEnabled;
				// The cast drops fractional minutes, so a 90-second window is saved as 1 and reads
				// back as 60 seconds.
				databaseRule.TriggerDurationMinutes = (int)specificRule.TriggerWindow.TotalMinutes;
				databaseRule.TriggerOccurrences = specificRule.OccurrencesCount;
				databaseRule.LockoutDurationMinutes = (int)specificRule.LockoutDuration.TotalMinutes;
				// Criteria are saved as single-line XML keyed by detector type; TranslateRule
				// reads them back with the same detector type.
				databaseRule.ScopeInfo = specificRule.Criteria.ToXElement(this._detectorType).ToString(SaveOptions.DisableFormatting);
			}

			public bool SupportsEditing
			{
				get { return true; }
			}

			public bool HasRuleWithName(string nameInput)
			{
				bool hasRuleWithName = false;
				WithDB((db, det) => { hasRuleWithName = det().Any(dr => dr.RuleName == nameInput); });
				return hasRuleWithName;
			}

			public int GetCurrentMaxPriority()
			{
				var maxPriority = 0;
				// Max throws on an empty sequence, so a detector with no rules reports 0.
				WithDB((db, det) => { maxPriority = det().Any() ? det().Max(r => r.Priority) : 0; });
				return maxPriority;
			}

			public Guid CreateRule(IDetectorRule updateSpecificRule)
			{
				var id = Guid.NewGuid();
				// The id and detector type are set here; every other column, priority included,
				// comes from the rule passed in.
				var dbRule = new LocalDatabase.DetectorRule { DetectorRuleID = id, DetectorType = this._detectorType };
				this.WithDB((db, det) => {
					UpdateDatabaseRule(updateSpecificRule, dbRule);
					db.DetectorRules.Add(dbRule);
					db.SaveChanges();
				});
				return id;
			}

			public void EditRule(Guid id, IDetectorRule updateSpecificRule)
			{
				this.WithDB((db, det) => {
					// The lookup is limited to this detector type, so an id that is unknown or
					// belongs to another detector leaves the database unchanged and raises no
					// error.
					var r = det().FirstOrDefault(rr => rr.DetectorRuleID == id);
					if (r != null)
					{
						UpdateDatabaseRule(updateSpecificRule, r);
						db.SaveChanges();
					}
				});
			}
			/// <summary>
			/// Both rules must belong to this detector type. The two priorities are swapped in
			/// memory and written by one SaveChanges, so priorities 2 and 5 become 5 and 2.
			/// </summary>
			public void OrderingSwapPlaces(Guid fromID, Guid toID)
			{
				this.WithDB((db, det) => {
					var rules = det().ToArray();
					var r1 = rules.FirstOrDefault(r => r.DetectorRuleID == fromID);
					var r2 = rules.FirstOrDefault(r => r.DetectorRuleID == toID);
					if (r1 != null && r2 != null)
					{
						var r1p = r1.Priority;
						var r2p = r2.Priority;
						r1.Priority = r2p;
						r2.Priority = r1p;
						db.SaveChanges();
					}
				});
			}

			public void RemoveRule(Guid id)
			{
				this.WithDB((db, det) => {
					// The lookup searches the whole table, but only rules of this detector type
					// with a larger priority are then moved down. Removing priority 2 from 1, 2,
					// 3, 4 leaves 1, 2, 3.
					var rule = db.DetectorRules.FirstOrDefault(r => r.DetectorRuleID == id);
					if (rule != null)
					{
						foreach (var lowerPriorityRule in det().Where(r => r.Priority > rule.Priority).ToArray())
						{
							lowerPriorityRule.Priority--;
						}
						db.DetectorRules.Remove(rule);
						db.SaveChanges();
					}
				});
			}
		}

		/// <summary>
		/// Exposes the untyped repository as TRule values. Reads pass through ReadBackRule and
		/// writes through ToIDetectorRule, and every other member is forwarded unchanged.
		/// </summary>
		private class SpecificRepository<TRule, TObservation> : IDetectorRuleRepository<TRule, TObservation>
			where TRule : BaseRule, new()
			where TObservation : BaseObservation, new()
		{
			private readonly Func<TRule, IDetectorRule> _fromSpecific;
			private readonly Func<IDetectorRule, TRule> _toSpecific;
			private readonly NonSpecificRepository _nonSpecificRepository;

			public SpecificRepository(DetectorInfoAdapter<TRule, TObservation> adapter, NonSpecificRepository nonSpecificRepository)
			{
				Func<TRule, IDetectorRule> fromSpecific = rule => adapter.ToIDetectorRule(rule);
				// The cast throws InvalidCastException if the adapter returns a rule of a type
				// other than TRule.
				Func<IDetectorRule, TRule> toSpecific = idr => (TRule)adapter.ReadBackRule(idr);
				this._fromSpecific = fromSpecific;
				this._toSpecific = toSpecific;
				this._nonSpecificRepository = nonSpecificRepository;
			}

			public string DetectorType
			{
				get { return this._nonSpecificRepository.DetectorType; }
			}

			private TRule TranslateRule(IDetectorRule genericRule)
			{
				return this._toSpecific(genericRule);
			}

			private IDetectorRule TranslateRuleToLessSpecific(TRule specificRule)
			{
				return this._fromSpecific(specificRule);
			}

			public bool HasAnyActiveRules
			{
				get { return this._nonSpecificRepository.HasAnyActiveRules; }
			}
			public Tuple<Guid, TRule>[] GetAllRules()
			{
				// Keeps each database id paired with its converted rule, so callers can pass the
				// id back to EditRule, OrderingSwapPlaces or RemoveRule.
				return this._nonSpecificRepository.GetAllRules().Select(t => Tuple.Create(t.Item1, TranslateRule(t.Item2))).ToArray();
			}

			public bool SupportsEditing
			{
				get { return this._nonSpecificRepository.SupportsEditing; }
			}

			public bool HasRuleWithName(string nameInput)
			{
				return this._nonSpecificRepository.HasRuleWithName(nameInput);
			}

			public int GetCurrentMaxPriority()
			{
				return this._nonSpecificRepository.GetCurrentMaxPriority();
			}

			public Guid CreateRule(TRule updateSpecificRule)
			{
				return this._nonSpecificRepository.CreateRule(TranslateRuleToLessSpecific(updateSpecificRule));
			}

			public void EditRule(Guid id, TRule updateSpecificRule)
			{
				this._nonSpecificRepository.EditRule(id, TranslateRuleToLessSpecific(updateSpecificRule));
			}

			public void OrderingSwapPlaces(Guid fromID, Guid toID)
			{
				this._nonSpecificRepository.OrderingSwapPlaces(fromID, toID);
			}

			public void RemoveRule(Guid id)
			{
				this._nonSpecificRepository.RemoveRule(id);
			}
		}

		/// <summary>
		/// The SQL logon methods below work on the whole SQLLogonRules table with no detector
		/// filter, and they return the entities directly.
		/// </summary>
		public SQLLogonRule[] GetAllRules()
		{
			using (var db = _repositoryFactory())
			{
				return db.SQLLogonRules.ToArray();
			}
		}

		public bool HasRuleWithName(string nameInput)
		{
			using (var db = _repositoryFactory())
			{
				return db.SQLLogonRules.Any(r => r.RuleName == nameInput);
			}
		}

		public int GetCurrentMaxPriority()
		{
			using (var db = _repositoryFactory())
			{
				return db.SQLLogonRules.Any() ? db.SQLLogonRules.Max(r => r.Priority) : 0;
			}
		}

		/// <summary>
		/// The callback fills in the new rule, priority included, before any context is opened; if
		/// it throws, nothing is written.
		/// </summary>
		public Guid CreateRule(Action<SQLLogonRule> update)
		{
			var id = Guid.NewGuid();
			var rule = new SQLLogonRule { SQLLogonRuleID = id };
			update(rule);
			using (var db = _repositoryFactory())
			{
				db.SQLLogonRules.Add(rule);
				db.SaveChanges();
			}
			return id;
		}

		public void EditRule(Guid id, Action<SQLLogonRule> update)
		{
			using (var db = _repositoryFactory())
			{
				// Unlike the other lookups, First throws InvalidOperationException when no rule
				// has this id.
				var rule = db.SQLLogonRules.First(r => r.SQLLogonRuleID == id);
				update(rule);
				db.SaveChanges();
			}
		}

		public void OrderingSwapPlaces(Guid fromID, Guid toID)
		{
			using (var db = this._repositoryFactory())
			{
				var r1 = db.SQLLogonRules.FirstOrDefault(r => r.SQLLogonRuleID == fromID);
				var r2 = db.SQLLogonRules.FirstOrDefault(r => r.SQLLogonRuleID == toID);
				// If either id is missing the swap is skipped and nothing is saved.
				if (r1 != null && r2 != null)
				{
					var r1p = r1.Priority;
					var r2p = r2.Priority;
					r1.Priority = r2p;
					r2.Priority = r1p;
					db.SaveChanges();
				}
			}
		}

		public void RemoveRule(Guid id)
		{
			using (var db = _repositoryFactory())
			{
				var rule = db.SQLLogonRules.FirstOrDefault(r => r.SQLLogonRuleID == id);
				if (rule != null)
				{
					// Rules ranked after the removed one move up one place, so the priorities stay
					// contiguous after the removal.
					foreach (var lowerPriorityRule in db.SQLLogonRules.Where(r => r.Priority > rule.Priority).ToArray())
					{
						lowerPriorityRule.Priority--;
					}
					db.SQLLogonRules.Remove(rule);
					db.SaveChanges();
				}
			}
		}
	}
}
