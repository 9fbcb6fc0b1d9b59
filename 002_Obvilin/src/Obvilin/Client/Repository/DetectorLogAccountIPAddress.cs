/*
 * Holds an account name, a source IP address string and a success flag as plain settable
 * properties over private fields, with no validation or formatting of any value.
 */
namespace Obvilin.Client.Repository
{
    public class DetectorLogAccountIPAddress
    {
        private string account;

        private string fromIPAddress;

        private bool success;

        /// <summary>
        /// Both strings start null and Success starts false until a caller sets them.
        /// </summary>
        public DetectorLogAccountIPAddress()
        {
        }

        public string Account
        {
            get { return account; }
            set { account = value; }
        }

        public string FromIPAddress
        {
            get { return fromIPAddress; }
            set { fromIPAddress = value; }
        }

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }
    }
}
