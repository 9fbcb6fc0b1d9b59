/*
 * Supplies the Winlogon detector's management UI parts: a rule scope editor, a check that offers
 * standard condition editors for just two store names, and one extra logon-types condition editor.
 */
namespace Obvilin.ClientCommon.Core
{
using Obvilin.ProviderInterface;
using Obvilin.ClientCommon.WPF ;

  class WinlogonConcreteManagementUI : IDetectorUIInterface<WinlogonDetectorBundle.WinlogonDetectorRule, WinlogonDetectorObservation>
  {
    public WinlogonConcreteManagementUI ()
    {
    }

    public IRuleScopeEditingUserControl<WinlogonDetectorBundle.WinlogonDetectorRule> GetRuleScopeEditor ()
    {
      return new WinlogonRuleScopeEditor ();
    }

    /// <summary>
    /// True only when storeName equals one of the two fixed names; any other value, null included,
    /// gives false.
    /// </summary>
    public bool ShouldProvideStandardConditionEditorForObservationField (string storeName)
    {
      bool retVal = (storeName == bs.ow(-1381077786) ||
        storeName == bs.ow(-1381077775));

      return retVal;
    }

    /// <summary>
    /// Explicit interface implementation, reachable only through IDetectorUIInterface; each call
    /// returns a new one-element array.
    /// </summary>
    IConditionEditing<WinlogonDetectorObservation>[] IDetectorUIInterface<WinlogonDetectorBundle.WinlogonDetectorRule, WinlogonDetectorObservation>.GetConditionEditors ()
    {
      return new IConditionEditing<WinlogonDetectorObservation>[]
            {
              new ConditionEditingLogonTypes ()
            };
    }

    private class ConditionEditingLogonTypes : IConditionEditing<WinlogonDetectorObservation>
    {
      public ConditionEditingLogonTypes ()
      {
      }

      public string AddDescription
      {
        get
        {
          return bs.ow(-1381093855);
        }
      }

      /// <summary>
      /// Builds a fresh control on every call, so no two editors share an instance.
      /// </summary>
      public IConditionEditingUserControl<WinlogonDetectorObservation> MakeNewEditingControl ()
      {
        return new AccessLogWinlogonTypesCondition ();
      }
    }

  }
}
