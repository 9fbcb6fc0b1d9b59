/*
 * Holds one connector record as plain get/set properties over private fields, with no validation
 * or change tracking.
 */
using System;

using Obvilin.ProviderInterface;

namespace Obvilin.Client.LocalDatabase
{
    public class SMTPExchangeConnector
    {
        Guid _SMTPExchangeConnectorID;
        Guid _SMTPExchangeRuleID;
        string _ConnectorName;
        /// <summary>
        /// Kept apart from _SMTPExchangeRuleID; nothing here copies one into the other, so each
        /// must be set on its own.
        /// </summary>
        Guid _SMTPExchangeRule_SMTPExchangeRuleID;
        SMTPExchangeRule _SMTPExchangeRule;

        public SMTPExchangeConnector()
        {

        }

        /// <summary>
        /// SMTPExchangeConnectorID
        /// </summary>
        public Guid SMTPExchangeConnectorID
        {
            get { return _SMTPExchangeConnectorID; }
            set { _SMTPExchangeConnectorID = value; }
        }

        /// <summary>
        /// SMTPExchangeRuleID
        /// </summary>
        public Guid SMTPExchangeRuleID
        {
            get { return _SMTPExchangeRuleID; }
            set { _SMTPExchangeRuleID = value; }
        }

        /// <summary>
        /// ConnectorName
        /// </summary>
        public string ConnectorName
        {
            get { return _ConnectorName; }
            set { _ConnectorName = value; }
        }

        public Guid SMTPExchangeRule_SMTPExchangeRuleID
        {
            get { return _SMTPExchangeRule_SMTPExchangeRuleID; }
            set { _SMTPExchangeRule_SMTPExchangeRuleID = value; }
        }

        /// <summary>
        /// Virtual so a derived class can override access to the related rule; setting it does not
        /// update either rule ID property, and it stays null until assigned.
        /// </summary>
        public virtual SMTPExchangeRule SMTPExchangeRule
        {
            get { return _SMTPExchangeRule; }
            set { _SMTPExchangeRule = value; }
        }


    }
}
