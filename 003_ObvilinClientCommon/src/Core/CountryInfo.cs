namespace Obvilin.ClientCommon.Core
{
    public enum CountryCategoryInfoLevel
    {
        ContinentGroup,
        Continent,
        ContinentSubGroup
    }

    /// <summary>
    /// A node of the country tree: either a list of subcategories or a list of countries.
    /// </summary>
    public class CountryCategoryInfo
    {
        public CountryCategoryInfo(string name, CountryCategoryInfoLevel level, CountryCategoryInfo[] subCategories)
        {
            Name = name;
            Level = level;
            SubCategories = subCategories;
            Countries = new CountryInfo[0];
        }

        public CountryCategoryInfo(string name, CountryCategoryInfoLevel level, CountryInfo[] countries)
        {
            Name = name;
            Level = level;
            SubCategories = new CountryCategoryInfo[0];
            Countries = countries;
        }

        public string Name { get; private set; }
        public CountryCategoryInfoLevel Level { get; private set; }
        public CountryCategoryInfo[] SubCategories { get; private set; }
        public CountryInfo[] Countries { get; private set; }
    }

    /// <summary>
    /// A country or region with its code and the other names it is known by (none when null was
    /// given).
    /// </summary>
    public class CountryInfo
    {
        public CountryInfo(string countryName, string countryCode, string[] alternativeNames = null)
        {
            CountryName = countryName;
            CountryCode = countryCode;
            AlternativeNames = alternativeNames ?? new string[0];
        }

        public string CountryName { get; private set; }
        public string CountryCode { get; private set; }
        public string[] AlternativeNames { get; private set; }
    }
}
