/*
 * View model for one row of a live-rules status grid, built either from suspect observations
 * recorded before any block or from a ban instruction. Each constructor fixes the row's flags and
 * components once. The display members (brushes, expiry text, sort key, entry-type image) then
 * branch on IsBan, GlobalBlacklisted and FromBlacklist. Suspect swaps, pardons and block-end
 * updates are forwarded to the first component only. CanBeShown filters rows against the grid's
 * view options. GeoInfo is a dependency property, so the object belongs to the thread that created
 * it.
 */
using Newtonsoft.Json.Linq;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.Translations;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.Client.Wpf;
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obvilin.ClientCommon
{
  public class StatusLiveRuleViewModel : DependencyObject
  {
    /// <summary>
    /// Expiry text for rows that are not bans.
    /// </summary>
    private const string notYetBlockedExpiry = "—";
    /// <summary>
    /// Expiry text for local blacklist entries that are not also globally blacklisted.
    /// </summary>
    private const string localBlacklistExpiry = "∞";

    /// <summary>
    /// Ranking passed as the last FutureControl argument by EntryTypeImage: block 1, local
    /// blacklist 2, global blacklist 3, country block 5.
    /// </summary>
    private const int entryTypeOrderBlock = 1;
    private const int entryTypeOrderLocalBlacklist = 2;
    private const int entryTypeOrderGlobalBlacklist = 3;
    private const int entryTypeOrderCountryBlock = 5;
    private const int entryTypeOrderUnblocked = 10;

    /// <summary>
    /// First entry of Components, or null when Components is empty; the single target of every
    /// forwarded operation.
    /// </summary>
    private readonly LiveRuleComponentViewModel _primaryComponent;
    /// <summary>
    /// These four flags are set only in the constructors; the Actions properties and IsBan return
    /// them unchanged.
    /// </summary>
    private readonly bool _isLocallyBlacklistable;
    private readonly bool _isLocallyDeblacklistable;
    private readonly bool _isPardonable;
    private readonly bool _isBan;

    /// <summary>
    /// Builds a non-ban row; only the first suspect's IP address is used, so an empty list makes
    /// First() throw.
    /// </summary>
    public StatusLiveRuleViewModel(IList<RSuspectModel> suspectModelsBeforeBlock, DateTime? prevBlockEnded)
    {
      _isBan = false;
      var ipSingle = new IPSingle(IPInterning.TryParse(suspectModelsBeforeBlock.First().IPAddress));

      IPRange = ipSingle;
      IPAddresses = ipSingle.ToString();
      // MinValue means no expiry; Expiry and ExpirationDate ignore Until for non-ban rows anyway.
      Until = DateTime.MinValue;
      Reportable = false;
      FromBlacklist = false;
      GlobalBlacklisted = false;
      RBanInstruction = null;

      Components = new[]
                   {
                     new LiveRuleComponentViewModel(suspectModelsBeforeBlock, prevBlockEnded),
                   };

      // Of the three actions, only blacklisting is offered for a row that is not yet blocked;
      // removal and pardon stay false.
      _isLocallyBlacklistable = true;
      _primaryComponent = Components.FirstOrDefault();
    }

    /// <summary>
    /// Builds a ban row, taking range, expiry and flags from the ban instruction.
    /// </summary>
    public StatusLiveRuleViewModel(RBanInstruction banInstruction, StatusGridControl.RBlockConditionFormatter formatter)
    {
      _isBan = true;
      IPRange = banInstruction.FilteredIPRange;
      IPAddresses = banInstruction.FilteredIPRange.ToString();
      // Stored in local time, which Expiry and ExpirationDate format for display.
      Until = banInstruction.EndDateUTC.ToLocalTime();
      Reportable = banInstruction.Reportable;
      FromBlacklist = banInstruction.FromBlacklist;
      // True as soon as any block condition came from the global-blacklist provider.
      GlobalBlacklisted = banInstruction.BlockConditions.Any(c => c.ProviderName == FromGlobalBlacklistObservationProvider.ProviderName);

      RBanInstruction = banInstruction;

      // CountryCode and SolelyCountryRuleBlock are set only when a country condition carries a
      // country observation; otherwise they stay null and false.
      var countryCode = GetCountryCode(banInstruction);
      if (countryCode != null)
      {
        CountryCode = countryCode;
        SolelyCountryRuleBlock = IsSolelyCountryRuleBlock(banInstruction);
      }

      Components = LiveRuleComponentViewModel.GetComponentViewModels(banInstruction, formatter);

      // Example: origins [Block, LocalBlacklist] give blacklistable false, removable true,
      // pardonable false. With no components, All is true, so blacklistable and pardonable are
      // both true.
      _isLocallyBlacklistable = Components.All(c => c.Origin != LiveRuleComponentOrigin.LocalBlacklist);
      _isLocallyDeblacklistable = Components.Any(c => c.Origin == LiveRuleComponentOrigin.LocalBlacklist);
      _isPardonable = Components.All(c => c.Origin == LiveRuleComponentOrigin.Block);
      _primaryComponent = Components.FirstOrDefault();
    }

    public string IPAddresses { get; set; }

    public IPRange IPRange { get; set; }

    public DateTime Until { get; set; }

    public bool Reportable { get; set; }

    public bool FromBlacklist { get; set; }

    public string CountryCode { get; set; }

    public LiveRuleComponentViewModel[] Components { get; set; }

    #region Look

    private static readonly Brush _globalBlacklistBackground = new SolidColorBrush(Color.FromArgb(128, 50, 50, 50));
    private static readonly Brush _globalBlacklistForeground = Brushes.WhiteSmoke;

    private static readonly Brush _localBlacklistBackground = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
    private static readonly Brush _localBlacklistForeground = Brushes.WhiteSmoke;

    private static readonly Brush _blockBackground = new SolidColorBrush(Color.FromArgb(128, 90, 0, 0));
    private static readonly Brush _blockForeground = Brushes.WhiteSmoke;

    private static readonly Brush _observationsBackground = null;
    private static readonly Brush _observationsForeground = new SolidColorBrush(Color.FromArgb(255, 110, 110, 110));

    /// <summary>
    /// Non-ban rows get no fill. For bans, a global blacklist wins over a local one, which wins
    /// over a plain block.
    /// </summary>
    public Brush Background
    {
      get
      {
        if(!IsBan)
          return _observationsBackground;

        if(GlobalBlacklisted)
          return _globalBlacklistBackground;

        if(FromBlacklist)
          return _localBlacklistBackground;

        return _blockBackground;
      }
    }

    /// <summary>
    /// Same precedence as Background, so text and fill always come from the same category.
    /// </summary>
    public Brush Foreground
    {
      get
      {
        if(!IsBan)
          return _observationsForeground;

        if(GlobalBlacklisted)
          return _globalBlacklistForeground;

        if(FromBlacklist)
          return _localBlacklistForeground;

        return _blockForeground;
      }
    }

    /// <summary>
    /// A dependency property, so bindings pick up a value assigned after construction; it defaults
    /// to null.
    /// </summary>
    public GeoIPInfo GeoInfo
    {
      get { return (GeoIPInfo)GetValue(GeoInfoProperty); }
      set { SetValue(GeoInfoProperty, value); }
    }

    public static readonly DependencyProperty GeoInfoProperty =
        DependencyProperty.Register("GeoInfo", typeof(GeoIPInfo), typeof(StatusLiveRuleViewModel), new PropertyMetadata(null));

    #endregion

    #region SuspectModels

    public bool HasAnySuspects
    {
      // Ban rows always count as having suspects; other rows ask their first component.
      get { return IsBan || (_primaryComponent != null && _primaryComponent.HasAnySuspects); }
    }

    public void SwapSuspectModels(IEnumerable<RSuspectModel> suspectModels)
    {
      // Does nothing when the row has no components.
      if(_primaryComponent != null)
        _primaryComponent.SwapSuspectModels(suspectModels);
    }

    #endregion

    #region Country

    /// <summary>
    /// Both blacklist keys display "∞". Global is one day earlier than local, so the two kinds
    /// still sort apart. Not-yet-blocked rows sort at MinValue, below every real date.
    /// </summary>
    private static readonly Sortable<DateTime> localBlacklistExpirationSortable = new Sortable<DateTime>("∞", BlacklistConstants.BlacklistDistantDate);
    private static readonly Sortable<DateTime> globalBlacklistExpirationSortable = new Sortable<DateTime>("∞", BlacklistConstants.BlacklistDistantDate.AddDays(-1));
    private static readonly Sortable<DateTime> notYetBlockedExpirationSortable = new Sortable<DateTime>("—", DateTime.MinValue);

    /// <summary>
    /// Without specificCondition, this searches the first condition from the country provider. With
    /// one, it uses that condition only if it is from the country provider. From the chosen
    /// condition it takes the newest observation of the country meta type and reads the code from
    /// its ExtraInfo. Returns null when any step finds nothing.
    /// </summary>
    public static string GetCountryCode(RBanInstruction banInstruction, RBlockCondition specificCondition = null)
    {
      var countryCondition = specificCondition == null ? banInstruction.BlockConditions.FirstOrDefault(bc => bc.ProviderName == CountryRuleBlockObservationProvider.ProviderName) :
                             (specificCondition.ProviderName == CountryRuleBlockObservationProvider.ProviderName ? specificCondition : null);

      if (countryCondition != null)
      {
        var newestCountryObservation = countryCondition.Observations
                                                        .OrderByDescending(ro => ro.Timestamp)
                                                        .FirstOrDefault(o => o.ObservationType == DetectorObservationConstants.CountryMetaObservationType);

        if (newestCountryObservation != null)
        {
          var countryCode = newestCountryObservation.ExtraInfo.StringValue(CountryRuleBlockDetectorFactory.CountryCodeKey);
          return countryCode;
        }
      }

      return null;
    }

    public static bool IsSolelyCountryRuleBlock(RBanInstruction banInstruction)
    {
      var countryCode = GetCountryCode(banInstruction);
      // Example: conditions from the country provider and "SP" give false; a lone country
      // condition with a country observation gives true.
      return countryCode != null && (banInstruction.BlockConditions.Any(bc => bc.ProviderName != CountryRuleBlockObservationProvider.ProviderName) == false);
    }

    public bool SolelyCountryRuleBlock { get; set; }

    #endregion

    public bool IsBan
    {
      get { return _isBan; }
    }

    #region Actions

    public bool BlacklistableActionAvailable
    {
      get { return _isLocallyBlacklistable; }
    }

    public bool BlacklistRemovableActionAvailable
    {
      get { return _isLocallyDeblacklistable; }
    }

    public bool PardonActionAvailable
    {
      get { return _isPardonable; }
    }

    #endregion

    #region Expiry

    /// <summary>
    /// Sort key for the expiry column. A global blacklist takes precedence over FromBlacklist here,
    /// and all other bans sort by their actual end time.
    /// </summary>
    public Sortable<DateTime> ExpirationDate
    {
      get
      {
        if(IsBan)
        {
          if(GlobalBlacklisted)
            return globalBlacklistExpirationSortable;

          if(FromBlacklist)
            return localBlacklistExpirationSortable;

          // The text uses the translated date format, while ordering uses the raw Until value.
          return new Sortable<DateTime>(Until.ToString(Translation.Strings.LiveRules_DateFormat), Until);
        }


        return notYetBlockedExpirationSortable;
      }
    }

    public string Expiry
    {
      get
      {
        if(!IsBan)
          return notYetBlockedExpiry;

        // The global-blacklist label appears only when the row is both FromBlacklist and
        // GlobalBlacklisted; a global-only ban falls through to the "until" text.
        if(FromBlacklist)
        {
          if(GlobalBlacklisted)
            return Translation.Strings.LiveRules_GBL;

          return localBlacklistExpiry;
        }

        return Translation.Strings.LiveRules_UntilPrefix + Until.ToString(Translation.Strings.LiveRules_DateFormat);
      }
    }

    #endregion

    /// <summary>
    /// Comma-separated provider labels of the ban's conditions; EntryTypeImage uses the same text
    /// for both FutureControl strings.
    /// </summary>
    public string EntryTypes
    {
      get
      {
        if(!IsBan)
          return string.Empty;

        // Distinct is applied after mapping, so conditions SP, SP, IB yield two labels, not three.
        return string.Join(", ", RBanInstruction.BlockConditions.Select(bc => EntryTypeForProviderTooltip(bc.ProviderName)).Distinct());
      }
    }

    #region Entry Type
    #region Images

    private static readonly BitmapImage _localBlacklistNormalImage = new BitmapImage(new Uri("/Images/AppImages/MiniBlacklist.png", UriKind.Relative));
    private static readonly BitmapImage _localBlacklistSelectedImage = new BitmapImage(new Uri("/Images/AppImages/MiniBlacklistSelected.png", UriKind.Relative));

    private static readonly BitmapImage _blockNormalImage = new BitmapImage(new Uri("/Images/AppImages/MiniBlock.png", UriKind.Relative));
    private static readonly BitmapImage _blockSelectedImage = new BitmapImage(new Uri("/Images/AppImages/MiniBlockSelected.png", UriKind.Relative));

    private static readonly BitmapImage _distblockNormalImage = new BitmapImage(new Uri("/Images/AppImages/MiniDistributedBlock.png", UriKind.Relative));
    private static readonly BitmapImage _distblockSelectedImage = new BitmapImage(new Uri("/Images/AppImages/MiniDistributedBlockSelected.png", UriKind.Relative));

    private static readonly BitmapImage _globalBlacklistNormalImage = new BitmapImage(new Uri("/Images/AppImages/MiniBlacklisted.png", UriKind.Relative));
    private static readonly BitmapImage _globalBlacklistSelectedImage = new BitmapImage(new Uri("/Images/AppImages/MiniBlacklistedSelected.png", UriKind.Relative));

    #endregion

    /// <summary>
    /// Provider names that are not the country meta type, "SP" or "IB" are returned unchanged as
    /// their own label.
    /// </summary>
    private static string EntryTypeForProviderTooltip(string providerShortName)
    {
      if (providerShortName == DetectorObservationConstants.CountryMetaObservationType)
        return Translation.Strings.Entry_Country;

      switch(providerShortName)
      {
        case "SP": return Translation.Strings.Entry_SP;
        case "IB": return Translation.Strings.Entry_IB;
        default: return providerShortName;
      }
    }

    /// <summary>
    /// Picks the icon from the first component's origin. Returns null with no components or for
    /// unblocked evidence, and throws for any origin not listed.
    /// </summary>
    public Obvilin.Client.Wpf.FutureControl EntryTypeImage
    {
      get
      {
        if(_primaryComponent == null)
          return null;

        var origin = _primaryComponent.Origin;
        switch(origin)
        {
          case LiveRuleComponentOrigin.Block:
            // A block that has a country code shows that country's flag instead of the block icon.
            if (CountryCode != null)
            {
              var countryNameAndFlag = StatusGridControl.GetCountryNameAndFlag(CountryCode);
              // Only NormalImage is set for a flag, so it has no separate selected variants.
              var image = countryNameAndFlag.Item2;

              return new FutureControl(() =>
              {
                return new SelectionAwareImage { NormalImage = image };
              }, EntryTypes, EntryTypes, entryTypeOrderCountryBlock);
            }
            else
            {
              return new FutureControl(() =>
              {
                return new SelectionAwareImage { NormalImage = _blockNormalImage, SelectedImage = _blockSelectedImage, SelectedInactiveImage = _blockNormalImage };
              }, EntryTypes, EntryTypes, entryTypeOrderBlock);

            };

          case LiveRuleComponentOrigin.LocalBlacklist:
            return new FutureControl(() =>
                                     {
                                       return new SelectionAwareImage { NormalImage = _localBlacklistNormalImage, SelectedImage = _localBlacklistSelectedImage, SelectedInactiveImage = _localBlacklistNormalImage };
                                     }, EntryTypes, EntryTypes, entryTypeOrderLocalBlacklist);

          case LiveRuleComponentOrigin.GlobalBlacklist:
            return new FutureControl(() =>
                                     {
                                       return new SelectionAwareImage { NormalImage = _globalBlacklistNormalImage, SelectedImage = _globalBlacklistSelectedImage, SelectedInactiveImage = _globalBlacklistNormalImage };
                                     }, EntryTypes, EntryTypes, entryTypeOrderGlobalBlacklist);

          case LiveRuleComponentOrigin.UnblockedEvidence:
            return null;
        }

        throw new ArgumentOutOfRangeException();
      }
    }

    #endregion

    public bool GlobalBlacklisted { get; set; }

    public RBanInstruction RBanInstruction { get; set; }

    /// <summary>
    /// Pardons the user (evidence) that are in this instance's RBanInstruction with the given pardon.
    /// </summary>
    public void AddPardon(RBanPardon banPardon)
    {
      // Only the first component receives the pardon; a row with no components ignores it.
      if(_primaryComponent != null)
        _primaryComponent.AddPardon(banPardon);
    }

    public void SetBlockEnded(DateTime ended)
    {
      // Forwarded to the first component only; a no-op without components.
      if(_primaryComponent != null)
        _primaryComponent.SetBlockEnded(ended);
    }

    /// <summary>
    /// A global blacklist entry depends only on showGlobalBlacklist. The local flag applies only
    /// when the entry is not global. A row whose only condition is a country rule is hidden unless
    /// showCountryRuleBlocks is set.
    /// </summary>
    private bool CanBeShown(bool showLocalBlacklist, bool showGlobalBlacklist, bool showCountryRuleBlocks)
    {
      if(GlobalBlacklisted && !showGlobalBlacklist)
        return false;

      if(FromBlacklist && !GlobalBlacklisted && !showLocalBlacklist)
        return false;

      if(SolelyCountryRuleBlock && !showCountryRuleBlocks)
        return false;

      return true;
    }


    /// <summary>
    /// Unpacks the grid's view options and applies the same rules.
    /// </summary>
    internal bool CanBeShown(StatusGridControl.ViewOptions viewOptions)
    {
      var showLocalBlacklist = viewOptions.ShowLocalBlacklist;
      var showGlobalBlacklist = viewOptions.ShowGlobalBlacklist;
      var showCountryRuleBlocks = viewOptions.ShowCountryRuleBlocks;

      return CanBeShown(showLocalBlacklist, showGlobalBlacklist, showCountryRuleBlocks);
    }
  }
}
