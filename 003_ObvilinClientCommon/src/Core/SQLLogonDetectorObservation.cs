/*
 * Holds one SQL logon event as a serializable observation, normalizing the event's ID, time, user
 * and address.
 */
using System;
using Obvilin.ProviderInterface;
using Cydalor.Text;

namespace Obvilin.ClientCommon.Core {
  [Serializable] public class SQLLogonDetectorObservation : BaseObservation {
    #region required: full-parameter constructor

    /// <summary>
    /// Success is true only for IDs 18453 and 18454. The time is converted to UTC. The user is
    /// lowercased and trimmed so it compares equal to rule account lists. IP may be null if it does
    /// not parse.
    /// </summary>
    public SQLLogonDetectorObservation (ISQLFailureEvent ae)
    {
      long id = ae.ID;
      bool success = id == 18453 || id == 18454; //login successful
      DateTime time = ae.TimeCreated.ToUniversalTime();
      String user = ae.TargetUserName.ToLowerInvariant().Trim();
      var ip = IPInterning.TryParse (ae.IPAddress);
      IPAddress = ip;
      Success = success;
      UTCTimestamp = time;
      User = user;
      ID = id;
    }

    /// <summary>
    /// Leaves every property at its default.
    /// </summary>
    public SQLLogonDetectorObservation()
    {}

    #endregion

    #region ID

    [ExtraInfo ("id")]
    public Int64? ID { get; set; }

    #endregion


    #region string conversions

    public override string ToString()
    {
      string description = String.Format ("From {0} at {1}: {2} for {3}.",
                IPAddress, UTCTimestamp.ToString ("yyyy-MM-ddTHH:mm:ss.fffZ") + " UTC", Success ? "success" : "failure",User);
      return String.Format("SQL failed login attempt from {0}", description);
    }
    #endregion
  }
}
