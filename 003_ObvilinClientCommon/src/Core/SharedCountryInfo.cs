/*
 * Maps country codes to display names and keeps a fixed, continent-grouped tree of countries. Init
 * builds the tree of CountryCategoryInfo and CountryInfo nodes, then walks it with VisitCountries
 * to fill a case-insensitive code-to-country dictionary; both results live in static fields shared
 * by every caller. ForceInitialization is the only shown caller of Init, so it has to run before
 * CountriesByCode, CategorizedCountryTree or the name lookups are used.
 * GetCountryNameWithIsFallback resolves a code against the dictionary, then against two special
 * codes, then falls back to a formatted unknown marker. It returns a CountryName that says whether
 * the text is a real country name or a placeholder.
 */
namespace Obvilin.ClientCommon.Core {
    using System;
    using System.Collections.Immutable;
    using Obvilin.ClientData;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// All state here is static, with no instances. The two collections are replaced wholesale each
    /// time Init runs and are never edited in place, so a reference a caller already holds keeps
    /// its old contents.
    /// </summary>
    public static class SharedCountryInfo {
        /// <summary>
        /// Pairs display text with a flag, so callers can tell a real country name from a
        /// placeholder such as "None", "Internal", "Reserved" or the "??Unknown [..]" marker. A
        /// default(CountryName) holds null text and a false flag, so it reports IsKnownCountry as
        /// true. Only values made through the constructor, as every method here makes them, carry a
        /// meaningful flag.
        /// </summary>
        public struct CountryName {
            /// <summary>
            /// Holds either the CountryName of a matched CountryInfo or one of the placeholder
            /// texts built in this class.
            /// </summary>
            private readonly string _countryName;
            /// <summary>
            /// True for every placeholder this class builds, and false only for a successful
            /// dictionary hit in GetCountryNameWithIsFallback.
            /// </summary>
            private readonly bool _isFallbackName;

            /// <summary>
            /// Does no validation, so the caller alone decides whether the text counts as a
            /// fallback. The readonly fields make the value fixed once it is built.
            /// </summary>
            public CountryName(string countryName, bool isFallbackName) {
                this._countryName = countryName;
                this._isFallbackName = isFallbackName;
            }

            /// <summary>
            /// Named for its two possible contents. Callers that must tell them apart read
            /// IsFallbackName or IsKnownCountry instead of inspecting the text.
            /// </summary>
            public string CountryNameOrFallbackString {
                get { return this._countryName; }
            }

            public bool IsFallbackName {
                get { return this._isFallbackName; }
            }

            /// <summary>
            /// Always the exact inverse of IsFallbackName. Both exist so call sites can test the
            /// positive or the negative case without negating.
            /// </summary>
            public bool IsKnownCountry {
                get { return !this._isFallbackName; }
            }
        }

        /// <summary>
        /// The {0} slot receives the code exactly as the caller passed it, with no case folding.
        /// For example, "zzq" yields "??Unknown [zzq]", and "ZZQ" yields "??Unknown [ZZQ]".
        /// </summary>
        private const string _unknownCountryNameFormatString = "??Unknown [{0}]";
        /// <summary>
        /// These three shared values are flagged as fallbacks, so they never count as known
        /// countries even though the text reads like a name. Because CountryName is a struct, each
        /// return hands the caller its own copy.
        /// </summary>
        private static readonly CountryName _internalCountryName = new CountryName("Internal", true);
        private static readonly CountryName _reservedCountryName = new CountryName("Reserved", true);
        /// <summary>
        /// Returned for a null code. It is kept apart from the unknown marker, which needs a
        /// non-null code to format.
        /// </summary>
        private static readonly CountryName _noneCountryName = new CountryName("None", true);
        /// <summary>
        /// Assigned only in Init, so it is null until Init has run. Its keys are
        /// CountryInfo.CountryCode values compared with OrdinalIgnoreCase.
        /// </summary>
        private static ImmutableDictionary<string, CountryInfo> _countriesByCode;
        /// <summary>
        /// Root of the category tree, whose top node is named "Countries". It is assigned only in
        /// Init and is null before then.
        /// </summary>
        private static CountryCategoryInfo _categorizedCountryTree;

        /// <summary>
        /// Builds the tree first and the dictionary second, because the dictionary is filled by
        /// walking the finished tree. Each call creates new objects and replaces both fields. A
        /// second call does not trip over existing keys, because it starts from an empty builder.
        /// </summary>
        private static void Init() {
            // Layout: a root node at ContinentGroup level, one node per continent at Continent
            // level, and ContinentSubGroup nodes that hold the CountryInfo leaves. The optional
            // third CountryInfo argument lists aliases. Aliases stay on the CountryInfo and are
            // never keys in _countriesByCode, so "EU" as an alias of many European entries does
            // not clash with the "EU" code in the "Other" group. Most codes have three letters,
            // but "Other" also holds two-letter codes such as "A1", "AP" and "O1". Every code must
            // be unique across the whole tree, ignoring case, or the dictionary build below
            // throws. The "Other" group sits under the Oceania node, so tree walkers find those
            // entries there.
            SharedCountryInfo._categorizedCountryTree = new CountryCategoryInfo("Countries", CountryCategoryInfoLevel.ContinentGroup, new[] {
                new CountryCategoryInfo("Africa", CountryCategoryInfoLevel.Continent, new[] {
                    new CountryCategoryInfo("Africa - Eastern Africa [AFE]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Burundi", "BDI"),
                        new CountryInfo("Comoros", "COM"),
                        new CountryInfo("Djibouti", "DJI"),
                        new CountryInfo("Eritrea", "ERI"),
                        new CountryInfo("Ethiopia", "ETH"),
                        new CountryInfo("Kenya", "KEN"),
                        new CountryInfo("Madagascar", "MDG"),
                        new CountryInfo("Malawi", "MWI"),
                        new CountryInfo("Mauritius", "MUS"),
                        new CountryInfo("Mayotte", "MYT"),
                        new CountryInfo("Mozambique", "MOZ"),
                        new CountryInfo("Réunion", "REU"),
                        new CountryInfo("Rwanda", "RWA"),
                        new CountryInfo("Seychelles", "SYC"),
                        new CountryInfo("Somalia", "SOM"),
                        new CountryInfo("South Sudan", "SSD"),
                        new CountryInfo("Tanzania", "TZA"),
                        new CountryInfo("Uganda", "UGA"),
                        new CountryInfo("Zambia", "ZMB"),
                        new CountryInfo("Zimbabwe", "ZWE"),
                    }),
                    new CountryCategoryInfo("Africa - Middle Africa [AFM]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Angola", "AGO"),
                        new CountryInfo("Cameroon", "CMR"),
                        new CountryInfo("Central African Republic", "CAF"),
                        new CountryInfo("Chad", "TCD"),
                        new CountryInfo("Congo", "COG"),
                        new CountryInfo("Democratic Republic of the Congo", "COD"),
                        new CountryInfo("Equatorial Guinea", "GNQ"),
                        new CountryInfo("Gabon", "GAB"),
                        new CountryInfo("Sao Tome and Principe", "STP"),
                    }),
                    new CountryCategoryInfo("Africa - Northern Africa [AFN]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Algeria", "DZA"),
                        new CountryInfo("Egypt", "EGY"),
                        new CountryInfo("Libya", "LBY"),
                        new CountryInfo("Morocco", "MAR"),
                        new CountryInfo("Sudan", "SDN"),
                        new CountryInfo("Tunisia", "TUN"),
                        new CountryInfo("Western Sahara", "ESH"),
                    }),
                    new CountryCategoryInfo("Africa - Southern Africa [AFS]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Botswana", "BWA"),
                        new CountryInfo("Eswatini", "SWZ"),
                        new CountryInfo("Lesotho", "LSO"),
                        new CountryInfo("Namibia", "NAM"),
                        new CountryInfo("South Africa", "ZAF"),
                    }),
                    new CountryCategoryInfo("Africa - Western Africa [AFW]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Benin", "BEN"),
                        new CountryInfo("Burkina Faso", "BFA"),
                        new CountryInfo("Cabo Verde", "CPV"),
                        new CountryInfo("Gambia", "GMB"),
                        new CountryInfo("Ghana", "GHA"),
                        new CountryInfo("Guinea", "GIN"),
                        new CountryInfo("Guinea-Bissau", "GNB"),
                        new CountryInfo("Ivory Coast", "CIV"),
                        new CountryInfo("Liberia", "LBR"),
                        new CountryInfo("Mali", "MLI"),
                        new CountryInfo("Mauritania", "MRT"),
                        new CountryInfo("Niger", "NER"),
                        new CountryInfo("Nigeria", "NGA"),
                        new CountryInfo("Saint Helena, Ascension and Tristan da Cunha", "SHN"),
                        new CountryInfo("Senegal", "SEN"),
                        new CountryInfo("Sierra Leone", "SLE"),
                        new CountryInfo("Togo", "TGO"),
                    }),
                }),
                new CountryCategoryInfo("Americas", CountryCategoryInfoLevel.Continent, new[] {
                    new CountryCategoryInfo("Americas Caribbean [AMK]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Anguilla", "AIA"),
                        new CountryInfo("Antigua and Barbuda", "ATG"),
                        new CountryInfo("Aruba", "ABW"),
                        new CountryInfo("Bahamas", "BHS"),
                        new CountryInfo("Barbados", "BRB"),
                        new CountryInfo("Caribbean Netherlands", "BES"),
                        new CountryInfo("British Virgin Islands", "VGB"),
                        new CountryInfo("Cayman Islands", "CYM"),
                        new CountryInfo("Cuba", "CUB"),
                        new CountryInfo("Curaçao", "CUW"),
                        new CountryInfo("Dominica", "DMA"),
                        new CountryInfo("Dominican Republic", "DOM"),
                        new CountryInfo("Grenada", "GRD"),
                        new CountryInfo("Guadeloupe", "GLP"),
                        new CountryInfo("Haiti", "HTI"),
                        new CountryInfo("Jamaica", "JAM"),
                        new CountryInfo("Martinique", "MTQ"),
                        new CountryInfo("Montserrat", "MSR"),
                        new CountryInfo("Netherlands Antilles [Obsolete - use SXM, BES, CUW]", "ANT"),
                        new CountryInfo("Puerto Rico", "PRI"),
                        new CountryInfo("Saint Barthélemy", "BLM"),
                        new CountryInfo("Saint Kitts and Nevis", "KNA"),
                        new CountryInfo("Saint Lucia", "LCA"),
                        new CountryInfo("Saint Martin (French part)", "MAF"),
                        new CountryInfo("Saint Vincent and the Grenadines", "VCT"),
                        new CountryInfo("Sint Maarten (Dutch part)", "SXM"),
                        new CountryInfo("Trinidad and Tobago", "TTO"),
                        new CountryInfo("Turks and Caicos Islands", "TCA"),
                        new CountryInfo("US Virgin Islands", "VIR"),
                    }),
                    new CountryCategoryInfo("Americas Central [AMC]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Belize", "BLZ"),
                        new CountryInfo("Costa Rica", "CRI"),
                        new CountryInfo("El Salvador", "SLV"),
                        new CountryInfo("Guatemala", "GTM"),
                        new CountryInfo("Honduras", "HND"),
                        new CountryInfo("Mexico", "MEX"),
                        new CountryInfo("Nicaragua", "NIC"),
                        new CountryInfo("Panama", "PAN"),
                    }),
                    new CountryCategoryInfo("Americas North [AMN]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Bermuda", "BMU"),
                        new CountryInfo("Canada", "CAN"),
                        new CountryInfo("Greenland", "GRL"),
                        new CountryInfo("Saint Pierre and Miquelon", "SPM"),
                        new CountryInfo("United States", "USA", new[] { "US", "United States of America" }),
                    }),
                    new CountryCategoryInfo("Americas South [AMS]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Argentina", "ARG"),
                        new CountryInfo("Bolivia", "BOL"),
                        new CountryInfo("Brazil", "BRA"),
                        new CountryInfo("Chile", "CHL"),
                        new CountryInfo("Colombia", "COL"),
                        new CountryInfo("Ecuador", "ECU"),
                        new CountryInfo("Falkland Islands (Malvinas)", "FLK"),
                        new CountryInfo("French Guiana", "GUF"),
                        new CountryInfo("Guyana", "GUY"),
                        new CountryInfo("Paraguay", "PRY"),
                        new CountryInfo("Peru", "PER"),
                        new CountryInfo("Suriname", "SUR"),
                        new CountryInfo("Uruguay", "URY"),
                        new CountryInfo("Venezuela", "VEN"),
                    }),
                }),
                new CountryCategoryInfo("Asia", CountryCategoryInfoLevel.Continent, new[] {
                    new CountryCategoryInfo("Asia - Central Asia [ASC]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Kazakhstan", "KAZ"),
                        new CountryInfo("Kyrgyzstan", "KGZ"),
                        new CountryInfo("Tajikistan", "TJK"),
                        new CountryInfo("Turkmenistan", "TKM"),
                        new CountryInfo("Uzbekistan", "UZB"),
                    }),
                    new CountryCategoryInfo("Asia - East Asia [ASE]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("China", "CHN", new[] { "PRC", "People's Republic of China" }),
                        new CountryInfo("Hong Kong", "HKG"),
                        new CountryInfo("Japan", "JPN"),
                        new CountryInfo("Macao", "MAC"),
                        new CountryInfo("Mongolia", "MNG"),
                        new CountryInfo("North Korea", "PRK", new[] { "DPRK" }),
                        new CountryInfo("South Korea", "KOR", new[] { "Korea", "Republic of Korea" }),
                        new CountryInfo("Taiwan", "TWN", new[] { "Republic of China", "ROC" }),
                    }),
                    new CountryCategoryInfo("Asia - South-East Asia [ASN]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Brunei", "BRN"),
                        new CountryInfo("Cambodia", "KHM"),
                        new CountryInfo("Indonesia", "IDN"),
                        new CountryInfo("Laos", "LAO"),
                        new CountryInfo("Malaysia", "MYS"),
                        new CountryInfo("Myanmar", "MMR"),
                        new CountryInfo("Philippines", "PHL"),
                        new CountryInfo("Singapore", "SGP"),
                        new CountryInfo("Thailand", "THA"),
                        new CountryInfo("Timor-Leste", "TLS"),
                        new CountryInfo("Viet Nam", "VNM"),
                    }),
                    new CountryCategoryInfo("Asia - South Asia [ASS]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Afghanistan", "AFG"),
                        new CountryInfo("Bangladesh", "BGD"),
                        new CountryInfo("Bhutan", "BTN"),
                        new CountryInfo("India", "IND"),
                        new CountryInfo("Iran (Islamic Republic of)", "IRN"),
                        new CountryInfo("Maldives", "MDV"),
                        new CountryInfo("Nepal", "NPL"),
                        new CountryInfo("Pakistan", "PAK"),
                        new CountryInfo("Sri Lanka", "LKA"),
                    }),
                    new CountryCategoryInfo("Asia - Near East and West Asia [ASW]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Armenia", "ARM"),
                        new CountryInfo("Azerbaijan", "AZE"),
                        new CountryInfo("Bahrain", "BHR"),
                        new CountryInfo("Cyprus", "CYP"),
                        new CountryInfo("Georgia", "GEO"),
                        new CountryInfo("Iraq", "IRQ"),
                        new CountryInfo("Israel", "ISR"),
                        new CountryInfo("Jordan", "JOR"),
                        new CountryInfo("Kuwait", "KWT"),
                        new CountryInfo("Lebanon", "LBN"),
                        new CountryInfo("Oman", "OMN"),
                        new CountryInfo("Palestine", "PSE", new[] { "State of Palestine" }),
                        new CountryInfo("Qatar", "QAT"),
                        new CountryInfo("Saudi Arabia", "SAU"),
                        new CountryInfo("Syrian Arab Republic", "SYR"),
                        new CountryInfo("Türkiye", "TUR"),
                        new CountryInfo("United Arab Emirates", "ARE", new[] { "UAE", "Emirates" }),
                        new CountryInfo("Yemen", "YEM"),
                    }),
                }),
                new CountryCategoryInfo("Europe", CountryCategoryInfoLevel.Continent, new[] {
                    new CountryCategoryInfo("Europe - Eastern Europe [EUE]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Belarus", "BLR"),
                        new CountryInfo("Bulgaria", "BGR", new[] { "EU", "European Union" }),
                        new CountryInfo("Czechia", "CZE", new[] { "Czech Republic", "EU", "European Union" }),
                        new CountryInfo("Hungary", "HUN", new[] { "EU", "European Union" }),
                        new CountryInfo("Republic of Moldova", "MDA"),
                        new CountryInfo("Poland", "POL", new[] { "EU", "European Union" }),
                        new CountryInfo("Romania", "ROU", new[] { "EU", "European Union" }),
                        new CountryInfo("Russia", "RUS"),
                        new CountryInfo("Slovakia", "SVK", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Ukraine", "UKR"),
                    }),
                    new CountryCategoryInfo("Europe - Northern Europe [EUN]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Åland Islands", "ALA", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Denmark", "DNK", new[] { "EU", "European Union" }),
                        new CountryInfo("Estonia", "EST", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Faroe Islands", "FRO"),
                        new CountryInfo("Finland", "FIN", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Guernsey", "GGY"),
                        new CountryInfo("Iceland", "ISL"),
                        new CountryInfo("Ireland", "IRL", new[] { "Eire", "Republic of Ireland", "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Isle of Man", "IMN"),
                        new CountryInfo("Jersey", "JEY"),
                        new CountryInfo("Latvia", "LVA", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Lithuania", "LTU", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Norway", "NOR"),
                        new CountryInfo("Svalbard and Jan Mayen", "SJM"),
                        new CountryInfo("Sweden", "SWE", new[] { "EU", "European Union" }),
                        new CountryInfo("United Kingdom", "GBR", new[] { "UK", "Great Britain", "England", "Scotland", "Wales", "Northern Ireland", "EU", "European Union" }),
                    }),
                    new CountryCategoryInfo("Europe - South and South-West Europe [EUS]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Albania", "ALB"),
                        new CountryInfo("Andorra", "AND"),
                        new CountryInfo("Bosnia and Herzegovina", "BIH"),
                        new CountryInfo("Croatia", "HRV", new[] { "EU", "European Union" }),
                        new CountryInfo("Gibraltar", "GIB", new[] { "EU", "European Union" }),
                        new CountryInfo("Greece", "GRC", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Italy", "ITA", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Kosovo", "XKX"),
                        new CountryInfo("Malta", "MLT", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Montenegro", "MNE"),
                        new CountryInfo("North Macedonia", "MKD", new[] { "Macedonia", "FYROM" }),
                        new CountryInfo("Portugal", "PRT", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("San Marino", "SMR"),
                        new CountryInfo("Serbia", "SRB"),
                        new CountryInfo("Slovenia", "SVN", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Spain", "ESP", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Vatican City", "VAT"),
                    }),
                    new CountryCategoryInfo("Europe - Central and Western Europe [EUC]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Austria", "AUT", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Belgium", "BEL", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("France", "FRA", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Germany", "DEU", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Luxembourg", "LUX", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Monaco", "MCO", new[] { "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Liechtenstein", "LIE"),
                        new CountryInfo("Netherlands", "NLD", new[] { "Holland", "EU", "European Union", "Euro", "EUR", "Eurozone", "Euro Area" }),
                        new CountryInfo("Switzerland", "CHE"),
                    }),
                }),
                new CountryCategoryInfo("Oceania", CountryCategoryInfoLevel.Continent, new[] {
                    new CountryCategoryInfo("Oceania - Australia and New Zealand [OCA]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Australia", "AUS"),
                        new CountryInfo("New Zealand", "NZL"),
                        new CountryInfo("Norfolk Island", "NFK"),
                    }),
                    new CountryCategoryInfo("Oceania - Melanesia [OCM]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Fiji", "FJI"),
                        new CountryInfo("New Caledonia", "NCL"),
                        new CountryInfo("Papua New Guinea", "PNG"),
                        new CountryInfo("Solomon Islands", "SLB"),
                        new CountryInfo("Vanuatu", "VUT"),
                    }),
                    new CountryCategoryInfo("Oceania - Micronesia [OCN]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Guam", "GUM"),
                        new CountryInfo("Kiribati", "KIR"),
                        new CountryInfo("Marshall Islands", "MHL"),
                        new CountryInfo("Micronesia (Federated States of)", "FSM"),
                        new CountryInfo("Nauru", "NRU"),
                        new CountryInfo("Northern Mariana Islands", "MNP"),
                        new CountryInfo("Palau", "PLW"),
                    }),
                    new CountryCategoryInfo("Other", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("Anonymous Proxy", "A1"),
                        new CountryInfo("Satellite Provider", "A2"),
                        new CountryInfo("Antarctica", "ATA"),
                        new CountryInfo("Asia/Pacific Region", "AP"),
                        new CountryInfo("Bouvet Island", "BVT"),
                        new CountryInfo("British Indian Ocean Territory", "IOT"),
                        new CountryInfo("Christmas Island", "CXR"),
                        new CountryInfo("Cocos (Keeling) Islands", "CCK"),
                        new CountryInfo("Europe", "EU"),
                        new CountryInfo("French Southern Territories", "ATF"),
                        new CountryInfo("Heard Island and McDonald Islands", "HMD"),
                        new CountryInfo("Other Country", "O1"),
                        new CountryInfo("South Georgia and the South Sandwich Islands", "SGS"),
                        new CountryInfo("United States Minor Outlying Islands", "UMI"),
                    }),
                    new CountryCategoryInfo("Oceania - Polynesia [OCP]", CountryCategoryInfoLevel.ContinentSubGroup, new[] {
                        new CountryInfo("American Samoa", "ASM"),
                        new CountryInfo("Cook Islands", "COK"),
                        new CountryInfo("French Polynesia", "PYF"),
                        new CountryInfo("Niue", "NIU"),
                        new CountryInfo("Pitcairn", "PCN"),
                        new CountryInfo("Samoa", "WSM"),
                        new CountryInfo("Tokelau", "TKL"),
                        new CountryInfo("Tonga", "TON"),
                        new CountryInfo("Tuvalu", "TUV"),
                        new CountryInfo("Wallis and Futuna", "WLF"),
                    }),
                }),
            });

            // WithComparers is applied to Empty before ToBuilder, so the builder inherits the
            // case-insensitive key comparer; "usa", "Usa" and "USA" all reach the same entry.
            // Using a builder avoids creating a new immutable dictionary for every single Add.
            var countriesByCode = ImmutableDictionary<string, CountryInfo>.Empty.WithComparers(StringComparer.OrdinalIgnoreCase).ToBuilder();
            // Builder.Add, unlike the indexer setter, throws ArgumentException on a duplicate key.
            // A repeated code therefore surfaces during initialization instead of silently
            // overwriting an earlier entry. Only CountryCode is used as the key; names and aliases
            // are not indexed.
            VisitCountries(_categorizedCountryTree, c => countriesByCode.Add(c.CountryCode, c));
            // ToImmutable freezes the contents before the field is assigned, and this assignment
            // comes last, so the tree field is already set when the new dictionary becomes
            // visible. Until this line runs, readers of CountriesByCode still see the previous
            // dictionary or null.
            SharedCountryInfo._countriesByCode = countriesByCode.ToImmutable();
        }

        /// <summary>
        /// Walks the tree depth-first in pre-order: a category's own countries first, then each
        /// sub-category recursively in the order stored. The callback runs once for every
        /// CountryInfo reachable from the given category. Recursion depth equals the tree's depth,
        /// which is shallow for the tree built in Init.
        /// </summary>
        private static void VisitCountries(CountryCategoryInfo category, Action<CountryInfo> tourist) {
            foreach (var country in category.Countries) {
                tourist(country);
            }
            foreach (var subCategory in category.SubCategories) {
                VisitCountries(subCategory, tourist);
            }
        }

        /// <summary>
        /// Drops the flag from GetCountryNameWithIsFallback. The result can be a real name, "None",
        /// "Internal", "Reserved" or "??Unknown [code]", and the string alone does not show which;
        /// callers needing that distinction should use GetCountryNameWithIsFallback.
        /// </summary>
        public static string GetCountryNameOrFallbackString(string countryCode) {
            return GetCountryNameWithIsFallback(countryCode).CountryNameOrFallbackString;
        }

        /// <summary>
        /// Resolves in a fixed order: a null check, then the case-insensitive dictionary lookup,
        /// then an exact match against the two special codes, and finally the unknown marker.
        /// Traced examples: "gbr" gives "United Kingdom" with the flag false, "XYZ" gives
        /// "??Unknown [XYZ]" with the flag true, and null gives "None" with the flag true.
        /// </summary>
        public static CountryName GetCountryNameWithIsFallback(string countryCode) {
            // Null is caught here, so it never reaches the dictionary lookup or string.Format and
            // gets its own placeholder.
            if (countryCode == null) {
                return _noneCountryName;
            }

            // Reads through the property, so this depends on Init having run. Copying to a local
            // means one call works against a single dictionary even if Init replaces the field in
            // the meantime.
            var countriesByCode = CountriesByCode;
            // The lookup uses the dictionary's OrdinalIgnoreCase comparer, and the code that
            // follows treats a null result as a miss.
            var country = countriesByCode.GetOrDefault(countryCode);
            if (country == null) {
                // The switch uses ordinary case-sensitive string equality, unlike the dictionary.
                // A code that differs from the SharedConversions constants only in letter case
                // therefore falls through to the unknown marker. The switch is reached only after
                // the dictionary misses, so a tree code equal to either constant would resolve as
                // that country instead.
                switch (countryCode) {
                    case SharedConversions.CountryCodeInternal:
                        return _internalCountryName;
                    case SharedConversions.CountryCodeReserved:
                        return _reservedCountryName;
                }
                // Creates a new flagged value on each call, with the caller's code embedded as
                // passed. This is also the result for aliases, because they are not keys.
                return new CountryName(string.Format(_unknownCountryNameFormatString, countryCode), true);
            }

            // The only path that yields a false flag. It returns the main display name, never an
            // alias. For example, "ARE" gives "United Arab Emirates", while "UAE", which is only
            // an alias, reaches the unknown marker instead.
            return new CountryName(country.CountryName, false);
        }

        /// <summary>
        /// Exposes the shared dictionary, which callers cannot modify because it is immutable. It
        /// is null before Init, and each Init swaps in a new instance while earlier references keep
        /// their old contents.
        /// </summary>
        public static ImmutableDictionary<string, CountryInfo> CountriesByCode {
            get { return _countriesByCode; }
        }

        /// <summary>
        /// The only shown route to Init. Being internal, it lets code within the assembly choose
        /// when the tables are built. Calling it again rebuilds both collections with new objects.
        /// </summary>
        internal static void ForceInitialization() {
            Init();
        }

        /// <summary>
        /// Root of the tree built in Init, for callers that list countries by continent and
        /// sub-group. Its CountryInfo leaves are the same instances stored as values in the
        /// dictionary from the same Init call.
        /// </summary>
        public static CountryCategoryInfo CategorizedCountryTree {
            get { return _categorizedCountryTree; }
        }
    }
}
