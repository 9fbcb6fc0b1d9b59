namespace Obvilin.ClientCommon
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Obvilin.ClientCommon.WPF;
    using Obvilin.ClientCommon.WPF.RadarModels;

    /// <summary>
    /// Represents part or all of the data from a certain set of evidence for blocking,
    /// ie. the evidence from the moment that a ban was submitted previously.
    /// </summary>
    public class LiveRuleComponentViewModel : INotifyPropertyChanged
    {
        #region Private Fields

        private LiveRuleComponentOrigin _origin;
        private string _ruleName;
        private RObservation[] _observations;
        private readonly List<PardonOrModel<RSuspectModel>> _pardons = new List<PardonOrModel<RSuspectModel>>();
        private IList<RSuspectModel> _suspectModels;

        private RBanInstruction _RBanInstruction;
        private RBlockCondition _blockCondition;

        private DateTime? _prevBlockExpiry;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveRuleComponentViewModel" /> class.
        /// </summary>
        /// <param name="suspectModels">The suspect models.</param>
        /// <param name="prevBlockEnded">The previous block expiration.</param>
        public LiveRuleComponentViewModel(IList<RSuspectModel> suspectModels, DateTime? prevBlockEnded)
        {
            // Unblocked evidence has no rule, ban instruction or formatted condition. Its text
            // comes only from suspect models and pardons.
            _origin = LiveRuleComponentOrigin.UnblockedEvidence;
            _suspectModels = suspectModels;
            _formattedCondition = null;
            _prevBlockExpiry = prevBlockEnded;
            Regenerate();
        }

        /// <summary>
        /// Used only by GetComponentViewModels, one instance per block condition of a ban
        /// instruction.
        /// </summary>
        private LiveRuleComponentViewModel(
            LiveRuleComponentOrigin origin,
            RBanInstruction RBanInstruction,
            RBlockCondition blockCondition,
            FormattedCondition formattedCondition)
        {
            _origin = origin;
            _RBanInstruction = RBanInstruction;
            _ruleName = blockCondition.RuleName;
            _observations = blockCondition.Observations;
            _blockCondition = blockCondition;
            _formattedCondition = formattedCondition;

            // Only CountryMonitor conditions look up a country. A null result leaves CountryCode
            // null and the normal origin label applies.
            if (_blockCondition.ProviderName == "CountryMonitor")
            {
                string code = StatusLiveRuleViewModel.GetCountryCode(RBanInstruction, blockCondition);
                if (code != null) _countryCode = code;
            }

            Regenerate();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Display order used by GetComponentViewModels.
        /// </summary>
        private static readonly IEnumerable<LiveRuleComponentOrigin> _originOrders = new[]
        {
            LiveRuleComponentOrigin.LocalBlacklist,
            LiveRuleComponentOrigin.Block,
            LiveRuleComponentOrigin.GlobalBlacklist
        };

        /// <summary>
        /// Gets a value indicating whether this instance is unblocked evidence.
        /// </summary>
        /// <value><c>true</c> if this instance is unblocked evidence; otherwise, <c>false</c>.</value>
        public bool IsUnblockedEvidence
        {
            get { return _origin == LiveRuleComponentOrigin.UnblockedEvidence; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is from local blacklist.
        /// </summary>
        /// <value><c>true</c> if this instance is from local blacklist; otherwise, <c>false</c>.</value>
        public bool FromLocalBlacklist
        {
            get { return _origin == LiveRuleComponentOrigin.LocalBlacklist; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is from global blacklist.
        /// </summary>
        /// <value><c>true</c> if this instance is from global blacklist; otherwise, <c>false</c>.</value>
        public bool FromGlobalBlacklist
        {
            get { return _origin == LiveRuleComponentOrigin.GlobalBlacklist; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is from block.
        /// </summary>
        /// <value><c>true</c> if this instance is from block; otherwise, <c>false</c>.</value>
        public bool FromBlock
        {
            get { return _origin == LiveRuleComponentOrigin.Block; }
        }

        /// <summary>
        /// Swaps the suspect models.
        /// </summary>
        /// <param name="suspectModels">The suspect models.</param>
        public void SwapSuspectModels(IEnumerable<RSuspectModel> suspectModels)
        {
            // Only the first 100 models are kept, copied to an array so later changes to the
            // source do not show.
            _suspectModels = suspectModels.Take(100).ToArray();

            Regenerate();
        }

        /// <summary>
        /// Evidence and BlockedBy are cached fields, so every change to their inputs must come
        /// through here for bindings to refresh. Names are passed explicitly because
        /// CallerMemberName would supply "Regenerate".
        /// </summary>
        private void Regenerate()
        {
            _evidence = GenerateEvidence();
            OnPropertyChanged("Evidence");

            _blockedBy = GenerateBlockedBy();

            OnPropertyChanged("BlockedBy");
        }

        /// <summary>
        /// Gets a value indicating whether this instance has any suspects.
        /// </summary>
        /// <value><c>true</c> if this instance has any suspects; otherwise, <c>false</c>.</value>
        public bool HasAnySuspects
        {
            // True for any pardon or failed login. A list of only successful logins gives false.
            get { return GetPardonsAndSuspects().Any(x => x.IsPardon || !x.Model.IsSuccess); }
        }

        private string GenerateEvidence()
        {
            Func<bool, string, DateTime, bool, string> formatSingleLine = (success, username, timestamp, dateGrouped) =>
            {
                    return string.Format(
                        "{0} '{1}' at {2}",
                        success ? "✔" : "✖",
                        username,
                        timestamp.ToString(dateGrouped ? "HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss.fff")
                    );
                };
            Func<RSuspectModel, bool, string> formatSuspectModel =
                (sm, dateGrouped) => formatSingleLine(sm.IsSuccess, sm.Username, sm.TimestampUTC.ToLocalTime(), dateGrouped);
            // Observation timestamps are shown as given, without ToLocalTime, and always with the
            // full date.
            Func<RObservation, string> formatObs = obs => formatSingleLine(obs.IsSuccess, obs.UserName, obs.Timestamp, false);
            Func<DateTime, bool, string> formatPardon = (pardonDateTime, dateGrouped) =>
            {
                string format = "Pardon: {0}";
                DateTime localTime = pardonDateTime.ToLocalTime();
                return String.Format(format, localTime.ToString(dateGrouped ? "HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss.fff"));
            };
            // Stays null when there is nothing to list, e.g. unblocked evidence with no suspect
            // models.
            string text = null;
            if (IsUnblockedEvidence)
            {
                if (_suspectModels != null && _suspectModels.Any())
                {
                    var with_pardon = GetPardonsAndSuspects();
                    // Over ten entries, lines are grouped under a "dd MMMM yyyy" heading per local
                    // date and show only the time. For example, 12 entries over two days give two
                    // headed blocks.
                    if (with_pardon.Count() > 10)
                    {
                        string str = "\r\n";
                        IEnumerable<IGrouping<DateTime, PardonOrModel<RSuspectModel>>> by_date = with_pardon
                            .GroupBy(sm => sm.TimestampUTC.ToLocalTime().Date);
                        Func<IGrouping<DateTime, PardonOrModel<RSuspectModel>>, string> map_date_group = gr =>
                            gr.Key.ToString("dd MMMM yyyy") + "\r\n"
                            + string.Join("\r\n", gr.Select(sm => sm.IsPardon ? formatPardon(sm.PardonDateTime, true) : formatSuspectModel(sm.Model, true)));
                        text = string.Join(str, by_date.Select(map_date_group));
                    }
                    else
                    {
                        string str = "\r\n";
                        text = string.Join(str, with_pardon.Select(sm => sm.IsPardon ? formatPardon(sm.PardonDateTime, false) : formatSuspectModel(sm.Model, false)));
                    }

                    // The expiry note is appended to the end of the last line, not on a line of
                    // its own.
                    if (_prevBlockExpiry.HasValue)
                        text += " (ban expired at " + (_prevBlockExpiry.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff")) + ")";
                }
            }
            else if (_formattedCondition != null)
            {
                // Blacklist origins produce no evidence text, so Evidence stays null for them.
                if (FromBlock)
                {
                    RObservation[] os = _formattedCondition.Observations;
                    if (os != null && os.Any())
                        text = string.Join("\r\n", os.Select(formatObs));
                }
            }
            return text;
        }

        private IEnumerable<PardonOrModel<RSuspectModel>> GetPardonsAndSuspects()
        {
            // Deferred query, so HasAnySuspects and GenerateEvidence re-run it on each call.
            // Suspects and pardons are merged newest first. Only the latest pardon is included,
            // however many were added.
            IEnumerable<PardonOrModel<RSuspectModel>> enm =
                _suspectModels.Select(sm => new PardonOrModel<RSuspectModel>(sm))
                    .Concat(_pardons.OrderByDescending(s => s.TimestampUTC).Take(1))
                    .OrderByDescending(s => s.TimestampUTC);
            // After a block ended, only entries at or after its expiry remain. Pardons are kept
            // whatever their time.
            if (_prevBlockExpiry.HasValue)
                enm = enm.Where(p => p.TimestampUTC >= _prevBlockExpiry.Value || p.IsPardon);
            return enm;
        }

        private string GenerateBlockedBy()
        {
            // A country code outranks every origin, so a CountryMonitor condition always reads as
            // a country pattern.
            if (CountryCode != null) return "Saved Pattern (Country)";

            if (IsUnblockedEvidence) return "Unblocked evidence";

            if (FromGlobalBlacklist) return "Shared Blacklist";
                
            if (FromLocalBlacklist) return "Local Blacklist" + (string.IsNullOrWhiteSpace(_ruleName) ? string.Empty : ", Name \"" + _ruleName + "\"");

            // Reached only for Block origin, which needs a non-null formatted condition.
            return _formattedCondition.FriendlyType + " Pattern, Name \"" + _ruleName;
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Gets the R ban instruction.
        /// </summary>
        /// <value>The R ban instruction.</value>
        public RBanInstruction RBanInstruction
        {
            get { return _RBanInstruction; }
        }

        /// <summary>
        /// Gets the block condition.
        /// </summary>
        /// <value>The R block condition.</value>
        public RBlockCondition RBlockCondition
        {
            get { return _blockCondition; }
        }

        /// <summary>
        /// Gets the observations.
        /// </summary>
        /// <value>The observations.</value>
        public RObservation[] Observations
        {
            get { return _observations; }
        }

        /// <summary>
        /// Gets the origin.
        /// </summary>
        /// <value>The origin.</value>
        public LiveRuleComponentOrigin Origin
        {
            get { return _origin; }
        }

        /// <summary>
        /// Gets the name of the rule.
        /// </summary>
        /// <value>The name of the rule.</value>
        public string RuleName
        {
            get { return _ruleName; }
        }

        private string _blockedBy;
        /// <summary>
        /// Gets the blocked by property.
        /// </summary>
        /// <value>The blocked by property.</value>
        public string BlockedBy
        {
            get { return _blockedBy; }
        }

        private string _evidence;
        /// <summary>
        /// Gets the evidence.
        /// </summary>
        /// <value>The evidence.</value>
        public string Evidence
        {
            get { return _evidence; }
        }

        private readonly FormattedCondition _formattedCondition;

        /// <summary>
        /// Gets the country code.
        /// </summary>
        /// <value>The country code, or <c>null</c> if none.</value>
        public string CountryCode
        {
            get { return _countryCode; }
        }

        private readonly string _countryCode;

        /// <summary>
        /// Gets the component view models.
        /// </summary>
        /// <param name="RBanInstruction">The R ban instruction.</param>
        /// <param name="formatter">The formatter.</param>
        /// <returns>LiveRuleComponentViewModel[].</returns>
        public static LiveRuleComponentViewModel[] GetComponentViewModels(RBanInstruction RBanInstruction, StatusGridControl.RBlockConditionFormatter formatter)
        {
            var lst = new List<LiveRuleComponentViewModel>();
            foreach (RBlockCondition bc in RBanInstruction.BlockConditions)
            {
                // Provider names map to origins. Any provider not listed here is treated as a
                // Block.
                if (bc.ProviderName == "CommonBlacklistConditions")
                    lst.Add(new LiveRuleComponentViewModel(LiveRuleComponentOrigin.LocalBlacklist, RBanInstruction, bc, formatter(bc)));
                else if (bc.ProviderName == "CommonBlacklistSharedFeed")
                    lst.Add(new LiveRuleComponentViewModel(LiveRuleComponentOrigin.GlobalBlacklist, RBanInstruction, bc, formatter(bc)));
                else
                    lst.Add(new LiveRuleComponentViewModel(LiveRuleComponentOrigin.Block, RBanInstruction, bc, formatter(bc)));
            }

            // Sorted by _originOrders so local blacklist entries come first and shared blacklist
            // entries last.
            return lst.OrderByExample(_originOrders, x => x.Origin).ToArray();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        #endregion Public Properties

        /// <summary>
        /// Adds a pardon.
        /// </summary>
        /// <param name="banPardon"></param>
        public void AddPardon(RBanPardon banPardon)
        {
            // Every pardon is stored, but only the newest is shown in the evidence.
            _pardons.Add(new PardonOrModel<RSuspectModel>(banPardon.Timestamp));
            Regenerate();
        }

        /// <summary>
        /// Sets the block ended.
        /// </summary>
        /// <param name="ended">The ended.</param>
        public void SetBlockEnded(DateTime ended)
        {
            // Moves the cut-off used by GetPardonsAndSuspects, hiding older logins from the
            // evidence.
            _prevBlockExpiry = ended;
            Regenerate();
        }

        /// <summary>
        /// Holds either a suspect model or a pardon time, so both can be sorted together on
        /// TimestampUTC.
        /// </summary>
        private struct PardonOrModel<TModel> where TModel : class, ITimestampable
        {
            private TModel _model;
            private DateTime _pardonDateTime;

            public PardonOrModel(TModel model)
            {
                _model = model;
                _pardonDateTime = default(DateTime);
            }

            public PardonOrModel(DateTime pardonDateTime)
            {
                _pardonDateTime = pardonDateTime;
                _model = default(TModel);
            }

            public TModel Model
            {
                get { return _model; }
            }

            public bool IsPardon
            {
                // A pardon is recognised only by the absence of a model. A default instance
                // therefore counts as a pardon dated DateTime.MinValue.
                get { return _model == null; }
            }

            public DateTime PardonDateTime
            {
                get { return _pardonDateTime; }
            }

            public DateTime TimestampUTC
            {
                get
                {
                    if (_model == null)
                        return _pardonDateTime;
                    return _model.TimestampUTC;
                }
            }
        }
    }
}
