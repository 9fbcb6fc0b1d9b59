using System;

namespace Obvilin.Common
{
    public class CreateAccountModel
    {
        private readonly string _companyName;
        private readonly string _email;
        private readonly string _password;
        private readonly string _resellerCode;

        /// <summary>
        /// Validation runs in parameter order and stops at the first failure, so a blank company
        /// name is reported even when the email is also bad; blank or whitespace-only values raise
        /// ArgumentNullException too, not just null.
        /// </summary>
        public CreateAccountModel(string companyName, string email, string password, string resellerCode = null)
        {
            if (string.IsNullOrWhiteSpace(companyName))
            {
                throw new ArgumentNullException("companyName");
            }
            if (string.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentNullException("email");
            }
            // This runs only after the blank check above, so email is never null here; any single
            // "@" passes, so "a@" is accepted.
            if (!email.Contains("@"))
            {
                throw new ArgumentException("Email address must contain @", "email");
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException("password");
            }

            _companyName = companyName;
            _email = email;
            _password = password;
            // The reseller code is optional and stored unchecked, so it may be null, empty or
            // whitespace.
            _resellerCode = resellerCode;
        }

        public string CompanyName
        {
            get { return _companyName; }
        }

        public string Email
        {
            get { return _email; }
        }

        public string Password
        {
            get { return _password; }
        }

        public string ResellerCode
        {
            get { return _resellerCode; }
        }
    }
}
