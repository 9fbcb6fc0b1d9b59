/*
 * Makes the current user's Internet zone map put the www and license hosts of the domain, over
 * both http and https, in zone 2. It does this by writing a DWORD named after the scheme under
 * Domains\<domain>\<subdomain>.
 */
using Microsoft.Win32;
using Obvilin.ClientCommon;
using System;
using System.Collections.Generic;

namespace Obvilin.Client.Core
{
    class InternetTrustedSites
    {
        public static void EnsureObvilinDomainsTrusted()
        {
            var http = "http";
            var https = "https";

            // Item1 is the subkey name under the domain key, and Item2 is the scheme, used as the
            // value name.
            var subdomains = new List<Tuple<string, string>>()
            {
                Tuple.Create("www", https),
                Tuple.Create("www", http),
                Tuple.Create("license", https),
                Tuple.Create("license", http)
            };

            var currentUserKey = Registry.CurrentUser;
            var domainsKeyLocation = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
            var domainKey = currentUserKey.GetOrCreateSubKey(domainsKeyLocation, "obvilin.example", false);

            const int trustedSitesZone = 2;

            foreach (var subdomain in subdomains)
            {
                CreateSubdomainKeyAndValue(currentUserKey, domainsKeyLocation, "obvilin.example", subdomain, trustedSitesZone);
            }
        }

        private static void CreateSubdomainKeyAndValue(RegistryKey currentUserKey, string domainsKeyLocation, string domain, Tuple<string, string> subdomain, int zone)
        {
            var subdomainKey = currentUserKey.GetOrCreateSubKey($@"{domainsKeyLocation}\{domain}", subdomain.Item1, true);
            object value = subdomainKey.GetValue(subdomain.Item2);
            // Writes only when the value is missing or differs, so repeated calls leave correct
            // entries untouched. A non-numeric existing value makes Convert.ToInt32 throw.
            if (value == null || Convert.ToInt32(value) != zone)
            {
                subdomainKey.SetValue(subdomain.Item2, zone, RegistryValueKind.DWord);
            }
        }
    }
}
