/*
 * Builds a fixed tree of regions once and flattens its country entries into a case-insensitive
 * dictionary keyed by CountryCode. The tree has a World node over Continent nodes, Continent nodes
 * over ContinentSubGroup nodes, and CountryInfo entries at the bottom, with every label fetched
 * through StringTable.Lookup. Initialize must run before FindCountry, GetCountryName, GetCountries
 * or GetRootRegion give anything useful, because they read the static fields it fills. FindCountry
 * tries the map, then two reserved codes, then builds an unknown-code message, and returns a
 * LookupResult whose two flags separate resolved, placeholder and unknown outcomes.
 */
using System;
using System.Collections.Immutable;

/// <summary>
/// Static holder for the region tree, the flattened code map and the cached LookupResult values;
/// nothing here is per-instance, so every caller shares one set of data.
/// </summary>
public static class CountryLookup
{
    /// <summary>
    /// Fills rootRegion and countries once per process; later calls return at the guard, so the
    /// tree and map are built exactly once however many callers invoke it.
    /// </summary>
    public static void Initialize()
    {
        // A repeated call skips the whole build, which also keeps builder.Add from seeing each
        // code a second time and throwing on the duplicate keys.
        if (initialized)
        {
            return;
        }

        // The flag is raised before the tree is built, so a call made during the build returns at
        // once and does not start a second build.
        initialized = true;
        // The root must be stored before the dictionary is built, because VisitCountries below
        // starts from GetRootRegion; reversing the two steps would pass null into the walk. The
        // nesting is World, then five Continent nodes, then ContinentSubGroup nodes holding
        // CountryInfo arrays; some entries take an optional third string array, and several arrays
        // repeat the same lookups.
        SetRootRegion(
            new ContinentInfo(StringTable.Lookup(-274433706), GeoScope.World, new ContinentInfo[] { new(
                                                                     StringTable.Lookup(-274433726), GeoScope.Continent, new ContinentInfo[] { new(
                                                                     StringTable.Lookup(-274433715), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274433696), StringTable.Lookup(-274433681)),
    new(StringTable.Lookup(-274433639), StringTable.Lookup(-274433664)),
    new(StringTable.Lookup(-274433614), StringTable.Lookup(-274433607)),
    new(StringTable.Lookup(-274433622), StringTable.Lookup(-274433583)),
    new(StringTable.Lookup(-274433597), StringTable.Lookup(-274433590)),
    new(StringTable.Lookup(-274433541), StringTable.Lookup(-274433566)),
    new(StringTable.Lookup(-274433554), StringTable.Lookup(-274434027)),
    new(StringTable.Lookup(-274434044), StringTable.Lookup(-274433997)),
    new(StringTable.Lookup(-274433986), StringTable.Lookup(-274434011)),
    new(StringTable.Lookup(-274433963), StringTable.Lookup(-274433956)),
    new(StringTable.Lookup(-274433970), StringTable.Lookup(-274433931)),
    new(StringTable.Lookup(-274433948), StringTable.Lookup(-274433901)),
    new(StringTable.Lookup(-274433891), StringTable.Lookup(-274433916)),
    new(StringTable.Lookup(-274433865), StringTable.Lookup(-274433858)),
    new(StringTable.Lookup(-274433875), StringTable.Lookup(-274433836)),
    new(StringTable.Lookup(-274433850), StringTable.Lookup(-274433843)),
    new(StringTable.Lookup(-274433821), StringTable.Lookup(-274433814)),
    new(StringTable.Lookup(-274433253), StringTable.Lookup(-274433278)),
    new(StringTable.Lookup(-274433267), StringTable.Lookup(-274433228)),
    new(StringTable.Lookup(-274433241), StringTable.Lookup(-274433234))}), new(
                                                                     StringTable.Lookup(-274433185), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274433165), StringTable.Lookup(-274433158)),
    new(StringTable.Lookup(-274433179), StringTable.Lookup(-274433172)),
    new(StringTable.Lookup(-274433123), StringTable.Lookup(-274433148)),
    new(StringTable.Lookup(-274433115), StringTable.Lookup(-274433108)),
    new(StringTable.Lookup(-274433063), StringTable.Lookup(-274433088)),
    new(StringTable.Lookup(-274433026), StringTable.Lookup(-274433051)),
    new(StringTable.Lookup(-274433506), StringTable.Lookup(-274433531)),
    new(StringTable.Lookup(-274433475), StringTable.Lookup(-274433500)),
    new(StringTable.Lookup(-274433456), StringTable.Lookup(-274433441))}), new(
                                                                     StringTable.Lookup(-274433413), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274433427), StringTable.Lookup(-274433388)),
    new(StringTable.Lookup(-274433402), StringTable.Lookup(-274433395)),
    new(StringTable.Lookup(-274433376), StringTable.Lookup(-274433361)),
    new(StringTable.Lookup(-274433337), StringTable.Lookup(-274433330)),
    new(StringTable.Lookup(-274433286), StringTable.Lookup(-274433311)),
    new(StringTable.Lookup(-274433299), StringTable.Lookup(-274434796)),
    new(StringTable.Lookup(-274434810), StringTable.Lookup(-274434803)),
    new(StringTable.Lookup(-274434759), StringTable.Lookup(-274434784)),
    new(StringTable.Lookup(-274434734), StringTable.Lookup(-274434727))}), new(
                                                                     StringTable.Lookup(-274434740), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274434714), StringTable.Lookup(-274434707)),
    new(StringTable.Lookup(-274434658), StringTable.Lookup(-274434683)),
    new(StringTable.Lookup(-274434633), StringTable.Lookup(-274434626)),
    new(StringTable.Lookup(-274434648), StringTable.Lookup(-274434601)),
    new(StringTable.Lookup(-274434620), StringTable.Lookup(-274434573), new[] { StringTable.Lookup(-274434564) })}), new(
                                                                     StringTable.Lookup(-274434580), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274435065), StringTable.Lookup(-274435058)),
    new(StringTable.Lookup(-274435014), StringTable.Lookup(-274435039)),
    new(StringTable.Lookup(-274434986), StringTable.Lookup(-274434979)),
    new(StringTable.Lookup(-274434996), StringTable.Lookup(-274434949)),
    new(StringTable.Lookup(-274434961), StringTable.Lookup(-274434922)),
    new(StringTable.Lookup(-274434943), StringTable.Lookup(-274434936)),
    new(StringTable.Lookup(-274434892), StringTable.Lookup(-274434909)),
    new(StringTable.Lookup(-274434898), StringTable.Lookup(-274434859)),
    new(StringTable.Lookup(-274434871), StringTable.Lookup(-274434832)),
    new(StringTable.Lookup(-274434846), StringTable.Lookup(-274434839)),
    new(StringTable.Lookup(-274434282), StringTable.Lookup(-274434275)),
    new(StringTable.Lookup(-274434292), StringTable.Lookup(-274434245)),
    new(StringTable.Lookup(-274434265), StringTable.Lookup(-274434258)),
    new(StringTable.Lookup(-274434216), StringTable.Lookup(-274434233)),
    new(StringTable.Lookup(-274434191), StringTable.Lookup(-274434184)),
    new(StringTable.Lookup(-274434195), StringTable.Lookup(-274434156)),
    new(StringTable.Lookup(-274434167), StringTable.Lookup(-274434128))})}), new(
                                                                     StringTable.Lookup(-274434115), GeoScope.Continent, new ContinentInfo[] { new(
                                                                     StringTable.Lookup(-274434130), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274434082), StringTable.Lookup(-274434107)),
    new(StringTable.Lookup(-274434058), StringTable.Lookup(-274434051)),
    new(StringTable.Lookup(-274434533), StringTable.Lookup(-274434558)),
    new(StringTable.Lookup(-274434546), StringTable.Lookup(-274434507)),
    new(StringTable.Lookup(-274434521), StringTable.Lookup(-274434514)),
    new(StringTable.Lookup(-274434465), StringTable.Lookup(-274434490)),
    new(StringTable.Lookup(-274434463), StringTable.Lookup(-274434456)),
    new(StringTable.Lookup(-274434428), StringTable.Lookup(-274434381)),
    new(StringTable.Lookup(-274434394), StringTable.Lookup(-274434387)),
    new(StringTable.Lookup(-274434342), StringTable.Lookup(-274434367)),
    new(StringTable.Lookup(-274434317), StringTable.Lookup(-274434310)),
    new(StringTable.Lookup(-274434325), StringTable.Lookup(-274435822)),
    new(StringTable.Lookup(-274435831), StringTable.Lookup(-274435792)),
    new(StringTable.Lookup(-274435806), StringTable.Lookup(-274435799)),
    new(StringTable.Lookup(-274435752), StringTable.Lookup(-274435769)),
    new(StringTable.Lookup(-274435725), StringTable.Lookup(-274435718)),
    new(StringTable.Lookup(-274435740), StringTable.Lookup(-274435693)),
    new(StringTable.Lookup(-274435710), StringTable.Lookup(-274435703)),
    new(StringTable.Lookup(-274435656), StringTable.Lookup(-274435673)),
    new(StringTable.Lookup(-274435620), StringTable.Lookup(-274435637)),
    new(StringTable.Lookup(-274435591), StringTable.Lookup(-274435616)),
    new(StringTable.Lookup(-274436075), StringTable.Lookup(-274436068)),
    new(StringTable.Lookup(-274436043), StringTable.Lookup(-274436036)),
    new(StringTable.Lookup(-274436008), StringTable.Lookup(-274436025)),
    new(StringTable.Lookup(-274435979), StringTable.Lookup(-274435972)),
    new(StringTable.Lookup(-274435951), StringTable.Lookup(-274435944)),
    new(StringTable.Lookup(-274435935), StringTable.Lookup(-274435928)),
    new(StringTable.Lookup(-274435898), StringTable.Lookup(-274435891)),
    new(StringTable.Lookup(-274435858), StringTable.Lookup(-274435307))}), new(
                                                                     StringTable.Lookup(-274435277), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274435291), StringTable.Lookup(-274435284)),
    new(StringTable.Lookup(-274435233), StringTable.Lookup(-274435258)),
    new(StringTable.Lookup(-274435211), StringTable.Lookup(-274435204)),
    new(StringTable.Lookup(-274435182), StringTable.Lookup(-274435175)),
    new(StringTable.Lookup(-274435191), StringTable.Lookup(-274435152)),
    new(StringTable.Lookup(-274435167), StringTable.Lookup(-274435160)),
    new(StringTable.Lookup(-274435109), StringTable.Lookup(-274435134)),
    new(StringTable.Lookup(-274435086), StringTable.Lookup(-274435079))}), new(
                                                                     StringTable.Lookup(-274435100), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274435555), StringTable.Lookup(-274435580)),
    new(StringTable.Lookup(-274435530), StringTable.Lookup(-274435523)),
    new(StringTable.Lookup(-274435544), StringTable.Lookup(-274435497)),
    new(StringTable.Lookup(-274435513), StringTable.Lookup(-274435506)),
    new(StringTable.Lookup(-274435474), StringTable.Lookup(-274435435), new[]
    {
        StringTable.Lookup(-274435447),
        StringTable.Lookup(-274435414)
    })}), new(
                                                                     StringTable.Lookup(-274435376), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274435388), StringTable.Lookup(-274435341)),
    new(StringTable.Lookup(-274435357), StringTable.Lookup(-274435350)),
    new(StringTable.Lookup(-274461420), StringTable.Lookup(-274461437)),
    new(StringTable.Lookup(-274461426), StringTable.Lookup(-274461387)),
    new(StringTable.Lookup(-274461407), StringTable.Lookup(-274461400)),
    new(StringTable.Lookup(-274461351), StringTable.Lookup(-274461376)),
    new(StringTable.Lookup(-274461326), StringTable.Lookup(-274461319)),
    new(StringTable.Lookup(-274461294), StringTable.Lookup(-274461287)),
    new(StringTable.Lookup(-274461299), StringTable.Lookup(-274461260)),
    new(StringTable.Lookup(-274461273), StringTable.Lookup(-274461266)),
    new(StringTable.Lookup(-274461217), StringTable.Lookup(-274461242)),
    new(StringTable.Lookup(-274461197), StringTable.Lookup(-274461190)),
    new(StringTable.Lookup(-274461205), StringTable.Lookup(-274461678)),
    new(StringTable.Lookup(-274461668), StringTable.Lookup(-274461685))})}), new(
                                                                     StringTable.Lookup(-274461637), GeoScope.Continent, new ContinentInfo[] { new(
                                                                     StringTable.Lookup(-274461664), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274461611), StringTable.Lookup(-274461604)),
    new(StringTable.Lookup(-274461581), StringTable.Lookup(-274461574)),
    new(StringTable.Lookup(-274461591), StringTable.Lookup(-274461552)),
    new(StringTable.Lookup(-274461561), StringTable.Lookup(-274461554)),
    new(StringTable.Lookup(-274461533), StringTable.Lookup(-274461526))}), new(
                                                                     StringTable.Lookup(-274461479), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274461490), StringTable.Lookup(-274461451), new[]
    {
        StringTable.Lookup(-274461471),
        StringTable.Lookup(-274461457)
    }),
    new(StringTable.Lookup(-274460914), StringTable.Lookup(-274460875)),
    new(StringTable.Lookup(-274460845), StringTable.Lookup(-274460838)),
    new(StringTable.Lookup(-274460858), StringTable.Lookup(-274460851)),
    new(StringTable.Lookup(-274460825), StringTable.Lookup(-274460818)),
    new(StringTable.Lookup(-274460769), StringTable.Lookup(-274460794), new[] { StringTable.Lookup(-274460748) }),
    new(StringTable.Lookup(-274460767), StringTable.Lookup(-274460760), new[]
    {
        StringTable.Lookup(-274460706),
        StringTable.Lookup(-274460682)
    }),
    new(StringTable.Lookup(-274460676), StringTable.Lookup(-274460693), new[]
    {
        StringTable.Lookup(-274461162),
        StringTable.Lookup(-274461156)
    })}), new(
                                                                     StringTable.Lookup(-274461132), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274461137), StringTable.Lookup(-274461098)),
    new(StringTable.Lookup(-274461119), StringTable.Lookup(-274461112)),
    new(StringTable.Lookup(-274347939), StringTable.Lookup(-274461063)),
    new(StringTable.Lookup(-274461079), StringTable.Lookup(-274461040)),
    new(StringTable.Lookup(-274461027), StringTable.Lookup(-274461052)),
    new(StringTable.Lookup(-274461003), StringTable.Lookup(-274460996)),
    new(StringTable.Lookup(-274460970), StringTable.Lookup(-274460963)),
    new(StringTable.Lookup(-274460941), StringTable.Lookup(-274460934)),
    new(StringTable.Lookup(-274460950), StringTable.Lookup(-274462447)),
    new(StringTable.Lookup(-274462462), StringTable.Lookup(-274462455)),
    new(StringTable.Lookup(-274462401), StringTable.Lookup(-274462426))}), new(
                                                                     StringTable.Lookup(-274462384), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274462396), StringTable.Lookup(-274462349)),
    new(StringTable.Lookup(-274462367), StringTable.Lookup(-274462360)),
    new(StringTable.Lookup(-274462305), StringTable.Lookup(-274462330)),
    new(StringTable.Lookup(-274462287), StringTable.Lookup(-274462280)),
    new(StringTable.Lookup(-274462300), StringTable.Lookup(-274462253)),
    new(StringTable.Lookup(-274462248), StringTable.Lookup(-274462265)),
    new(StringTable.Lookup(-274462224), StringTable.Lookup(-274462209)),
    new(StringTable.Lookup(-274462229), StringTable.Lookup(-274462702)),
    new(StringTable.Lookup(-274462717), StringTable.Lookup(-274462710))}), new(
                                                                     StringTable.Lookup(-274462662), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274462673), StringTable.Lookup(-274462634)),
    new(StringTable.Lookup(-274462656), StringTable.Lookup(-274462641)),
    new(StringTable.Lookup(-274462594), StringTable.Lookup(-274462619)),
    new(StringTable.Lookup(-274462569), StringTable.Lookup(-274462562)),
    new(StringTable.Lookup(-274462583), StringTable.Lookup(-274462544)),
    new(StringTable.Lookup(-274462558), StringTable.Lookup(-274462551)),
    new(StringTable.Lookup(-274462506), StringTable.Lookup(-274462499)),
    new(StringTable.Lookup(-274462520), StringTable.Lookup(-274462473)),
    new(StringTable.Lookup(-274462494), StringTable.Lookup(-274462487)),
    new(StringTable.Lookup(-274461932), StringTable.Lookup(-274461949)),
    new(StringTable.Lookup(-274461939), StringTable.Lookup(-274461900)),
    new(StringTable.Lookup(-274461919), StringTable.Lookup(-274461912), new[] { StringTable.Lookup(-274461878) }),
    new(StringTable.Lookup(-274461830), StringTable.Lookup(-274461855)),
    new(StringTable.Lookup(-274461843), StringTable.Lookup(-274461804)),
    new(StringTable.Lookup(-274461815), StringTable.Lookup(-274461776)),
    new(StringTable.Lookup(-274461764), StringTable.Lookup(-274461781)),
    new(StringTable.Lookup(-274461738), StringTable.Lookup(-274461731), new[]
    {
        StringTable.Lookup(-274461702),
        StringTable.Lookup(-274461728),
        StringTable.Lookup(-274461716)
    }),
    new(StringTable.Lookup(-274462180), StringTable.Lookup(-274462197))})}), new(
                                                                     StringTable.Lookup(-274462153), GeoScope.Continent, new ContinentInfo[] { new(
                                                                     StringTable.Lookup(-274462174), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274462123), StringTable.Lookup(-274462116)),
    new(StringTable.Lookup(-274462130), StringTable.Lookup(-274462091), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274462080), StringTable.Lookup(-274462065), new[]
    {
        StringTable.Lookup(-274462023),
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274462036), StringTable.Lookup(-274461989), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274462011), StringTable.Lookup(-274462004)),
    new(StringTable.Lookup(-274461954), StringTable.Lookup(-274461979), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274463472), StringTable.Lookup(-274463457), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274463479), StringTable.Lookup(-274463440)),
    new(StringTable.Lookup(-274463453), StringTable.Lookup(-274463446), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463386), StringTable.Lookup(-274463379))}), new(
                                                                     StringTable.Lookup(-274463329), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274463311), StringTable.Lookup(-274463304), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463316), StringTable.Lookup(-274463269), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274463291), StringTable.Lookup(-274463284), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463234), StringTable.Lookup(-274463259)),
    new(StringTable.Lookup(-274463719), StringTable.Lookup(-274463744), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463694), StringTable.Lookup(-274463687)),
    new(StringTable.Lookup(-274463702), StringTable.Lookup(-274463663)),
    new(StringTable.Lookup(-274463677), StringTable.Lookup(-274463670), new[]
    {
        StringTable.Lookup(-274463628),
        StringTable.Lookup(-274463647),
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463634), StringTable.Lookup(-274463595)),
    new(StringTable.Lookup(-274463605), StringTable.Lookup(-274463566)),
    new(StringTable.Lookup(-274463555), StringTable.Lookup(-274463580), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463529), StringTable.Lookup(-274463522), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463538), StringTable.Lookup(-274463499)),
    new(StringTable.Lookup(-274463520), StringTable.Lookup(-274463505)),
    new(StringTable.Lookup(-274462966), StringTable.Lookup(-274462927), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274396579), StringTable.Lookup(-274462916), new[]
    {
        StringTable.Lookup(-274462889),
        StringTable.Lookup(-274462901),
        StringTable.Lookup(-274462859),
        StringTable.Lookup(-274462879),
        StringTable.Lookup(-274462822),
        StringTable.Lookup(-274462837),

        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    })}), new(
                                                                     StringTable.Lookup(-274462798), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274462812), StringTable.Lookup(-274462765)),
    new(StringTable.Lookup(-274462755), StringTable.Lookup(-274462780)),
    new(StringTable.Lookup(-274462730), StringTable.Lookup(-274462723)),
    new(StringTable.Lookup(-274463208), StringTable.Lookup(-274463225), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274463183), StringTable.Lookup(-274463176), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099)
    }),
    new(StringTable.Lookup(-274463192), StringTable.Lookup(-274463145), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463166), StringTable.Lookup(-274463159), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463115), StringTable.Lookup(-274463108)),
    new(StringTable.Lookup(-274463121), StringTable.Lookup(-274463082), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274463102), StringTable.Lookup(-274463095)),
    new(StringTable.Lookup(-274463048), StringTable.Lookup(-274463065), new[]
    {
        StringTable.Lookup(-274463015),
        StringTable.Lookup(-274463028)
    }),
    new(StringTable.Lookup(-274464494), StringTable.Lookup(-274464487), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464502), StringTable.Lookup(-274464463)),
    new(StringTable.Lookup(-274464480), StringTable.Lookup(-274464465)),
    new(StringTable.Lookup(-274464422), StringTable.Lookup(-274464447), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464398), StringTable.Lookup(-274464391), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464411), StringTable.Lookup(-274464404))}), new(
                                                                     StringTable.Lookup(-274464383), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274464332), StringTable.Lookup(-274464349), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464339), StringTable.Lookup(-274464300), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464314), StringTable.Lookup(-274464307), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464264), StringTable.Lookup(-274464281), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464751), StringTable.Lookup(-274464744), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464756), StringTable.Lookup(-274464709), new[]
    {
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464726), StringTable.Lookup(-274464687)),
    new(StringTable.Lookup(-274464676), StringTable.Lookup(-274464693), new[]
    {
        StringTable.Lookup(-274464647),
        StringTable.Lookup(-274462106),
        StringTable.Lookup(-274462099),
        StringTable.Lookup(-274463397),
        StringTable.Lookup(-274463423),
        StringTable.Lookup(-274463410),
        StringTable.Lookup(-274463371)
    }),
    new(StringTable.Lookup(-274464661), StringTable.Lookup(-274464622))})}), new(
                                                                     StringTable.Lookup(-274464640), GeoScope.Continent, new ContinentInfo[] { new(
                                                                     StringTable.Lookup(-274464590), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274464608), StringTable.Lookup(-274464593)),
    new(StringTable.Lookup(-274464545), StringTable.Lookup(-274464570)),
    new(StringTable.Lookup(-274464524), StringTable.Lookup(-274464541))}), new(
                                                                     StringTable.Lookup(-274463978), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274463994), StringTable.Lookup(-274463987)),
    new(StringTable.Lookup(-274463942), StringTable.Lookup(-274463967)),
    new(StringTable.Lookup(-274463915), StringTable.Lookup(-274463908)),
    new(StringTable.Lookup(-274463883), StringTable.Lookup(-274463876)),
    new(StringTable.Lookup(-274463850), StringTable.Lookup(-274463843))}), new(
                                                                     StringTable.Lookup(-274463857), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274463834), StringTable.Lookup(-274463827)),
    new(StringTable.Lookup(-274463782), StringTable.Lookup(-274463807)),
    new(StringTable.Lookup(-274463758), StringTable.Lookup(-274463751)),
    new(StringTable.Lookup(-274464238), StringTable.Lookup(-274464231)),
    new(StringTable.Lookup(-274464248), StringTable.Lookup(-274464201)),
    new(StringTable.Lookup(-274464221), StringTable.Lookup(-274464214)),
    new(StringTable.Lookup(-274464181), StringTable.Lookup(-274464142))}), new(
                                                                     StringTable.Lookup(-274464130), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274464105), StringTable.Lookup(-274464098)),
    new(StringTable.Lookup(-274464115), StringTable.Lookup(-274464076)),
    new(StringTable.Lookup(-274464083), StringTable.Lookup(-274464044)),
    new(StringTable.Lookup(-274464056), StringTable.Lookup(-274464009)),
    new(StringTable.Lookup(-274457318), StringTable.Lookup(-274457343)),
    new(StringTable.Lookup(-274457286), StringTable.Lookup(-274457311)),
    new(StringTable.Lookup(-274457255), StringTable.Lookup(-274457280)),
    new(StringTable.Lookup(-274457246), StringTable.Lookup(-274457239)),
    new(StringTable.Lookup(-274457186), StringTable.Lookup(-274457211)),
    new(StringTable.Lookup(-274457173), StringTable.Lookup(-274457134)),
    new(StringTable.Lookup(-274457094), StringTable.Lookup(-274464130)),
    new(StringTable.Lookup(-274457119), StringTable.Lookup(-274457112)),
    new(StringTable.Lookup(-274457539), StringTable.Lookup(-274457564)),
    new(StringTable.Lookup(-274457507), StringTable.Lookup(-274457532))}), new(
                                                                     StringTable.Lookup(-274457504), GeoScope.ContinentSubGroup, new CountryInfo[]
{
    new(StringTable.Lookup(-274457456), StringTable.Lookup(-274457441)),
    new(StringTable.Lookup(-274457422), StringTable.Lookup(-274457415)),
    new(StringTable.Lookup(-274457426), StringTable.Lookup(-274457387)),
    new(StringTable.Lookup(-274457394), StringTable.Lookup(-274457355)),
    new(StringTable.Lookup(-274457374), StringTable.Lookup(-274457367)),
    new(StringTable.Lookup(-274456830), StringTable.Lookup(-274456823)),
    new(StringTable.Lookup(-274456779), StringTable.Lookup(-274456772)),
    new(StringTable.Lookup(-274456786), StringTable.Lookup(-274456747)),
    new(StringTable.Lookup(-274456767), StringTable.Lookup(-274456760)),
    new(StringTable.Lookup(-274456709), StringTable.Lookup(-274456734))})})}));

        // A small mutable holder whose AddCountry method serves as the visit callback, so the walk
        // can fill a builder instead of copying an immutable map at every step.
        CountryBuilder builder = new();
        // The OrdinalIgnoreCase comparer is fixed on the empty dictionary before ToBuilder, so the
        // builder and the map made from it both match keys without regard to case. For example, if
        // an entry's code is stored in upper case, a lookup with the same letters in lower case
        // still finds it. Two codes that differ only in case count as one key.
        builder.countriesBuilder = ImmutableDictionary<string, CountryInfo>.Empty.WithComparers(StringComparer.OrdinalIgnoreCase).ToBuilder();
        // Walks the whole tree and adds every CountryInfo it reaches. ImmutableDictionary's
        // builder throws ArgumentException if a key is added again with a different value, so two
        // entries with the same code, ignoring case, would stop Initialize here.
        VisitCountries(GetRootRegion(), builder.AddCountry);

        // The finished map is frozen and published in one assignment, so readers of GetCountries
        // only ever see null or the complete map, never a half-filled one.
        SetCountries(builder.countriesBuilder.ToImmutable());
    }
    /// <summary>
    /// Resolves a code to a LookupResult in a fixed order: null input, then the dictionary, then
    /// the two reserved codes, then a generated unknown message. Only the dictionary path gives a
    /// result with both flags false. Initialize must already have run, since the lookup reads the
    /// countries map it publishes.
    /// </summary>
    public static CountryLookup.LookupResult FindCountry(string code)
    {
        // A null code is answered before the dictionary is touched, because a null key cannot be
        // looked up in the map.
        if (code == null)
        {
            // Returns the shared cached value, flagged unknown but not placeholder, so no new
            // result is built for a null code.
            return nullCodeResult;
        }

        // GetValueOrDefault yields null for a missing key rather than throwing, which lets the
        // fallback checks below run. The match uses the map's case-insensitive comparer.
        CountryInfo country = ImmutableDictionary.GetValueOrDefault(GetCountries(), code);
        // Only a code missing from the map reaches the reserved checks, so a reserved code that
        // also appeared in the tree would resolve as a normal country instead.
        if (country == null)
        {
            // This check uses string ==, which is ordinal and case-sensitive, unlike the
            // dictionary lookup. A reserved code is only recognised in the exact case returned by
            // StringTable.Lookup.
            if (code == StringTable.Lookup(-274370445))
            {
                // Reserved results are flagged both placeholder and unknown, so IsResolved is
                // false for them while IsPlaceholder still sets them apart from a plain miss.
                return firstReservedResult;
            }

            // The second reserved code gets the same exact, case-sensitive comparison as the
            // first.
            if (code == StringTable.Lookup(-274436165))
            {
                // This is a cached static like the first reserved result, with both flags true.
                return secondReservedResult;
            }

            // For any other unmatched code, the looked-up format string is filled with the code as
            // its first argument. A new result is built per call, flagged unknown but not
            // placeholder. The argument order is name, isPlaceholder, isUnknown, so false, true
            // here means not placeholder but unknown.
            return new(string.Format(StringTable.Lookup(-274456678), code), false, true);
        }

        // A code found in the map yields the entry's CountryName with both flags false, the only
        // path on which IsResolved returns true.
        return new(country.CountryName, false, false);
    }
    /// <summary>
    /// Depth-first, pre-order walk: the entries in region.Countries are passed to visit first, then
    /// each subgroup is walked recursively in the order GetSubGroups returns them. Recursion depth
    /// equals the tree depth, which is three levels for the tree built in Initialize.
    /// </summary>
    private static void VisitCountries(ContinentInfo region, Action<CountryInfo> visit)
    {
        // The node's own entries are visited before its children, so each level's CountryInfo
        // items reach the callback before any entry under its subgroups.
        foreach (CountryInfo country in region.Countries)
        {
            // The callback decides what happens to each entry; in Initialize it is
            // CountryBuilder.AddCountry, so an exception thrown there ends the walk.
            visit(country);
        }

        // Recursing into every child reaches all leaf entries whatever level they sit on.
        foreach (ContinentInfo child in region.GetSubGroups())
        {
            // The same callback is passed down, so every entry in the tree goes to one shared
            // builder.
            VisitCountries(child, visit);
        }
    }
    /// <summary>
    /// Shortcut that keeps only the name text from FindCountry and drops the flags. A null,
    /// reserved or unknown code therefore still returns a string, either the cached label or the
    /// formatted unknown message. Callers that must tell these cases apart should use FindCountry
    /// and IsResolved.
    /// </summary>
    public static string GetCountryName(string code)
    {
        return FindCountry(code).GetName();
    }

    /// <summary>
    /// Returns the shared map, which is null until Initialize has published it.
    /// </summary>
    public static ImmutableDictionary<string, CountryInfo> GetCountries()
    {
        // Hands out the same immutable instance to every caller, so no caller can change the map
        // another sees.
        return countries;
    }
    /// <summary>
    /// Only Initialize calls this, after the builder has been frozen.
    /// </summary>
    private static void SetCountries(ImmutableDictionary<string, CountryInfo> value)
    {
        countries = value;
    }

    /// <summary>
    /// Returns the top World node, or null before Initialize has run.
    /// </summary>
    public static ContinentInfo GetRootRegion()
    {
        return rootRegion;
    }
    /// <summary>
    /// Initialize sets this before walking the tree, since VisitCountries reads the root back
    /// through GetRootRegion.
    /// </summary>
    private static void SetRootRegion(ContinentInfo value)
    {
        rootRegion = value;
    }
    /// <summary>
    /// Immutable result of FindCountry: a display name plus two flags. Outcomes map as follows:
    /// found, both false; null or unmatched code, unknown only; reserved code, both true. A
    /// default(LookupResult) has a null name and both flags false, so it reports IsResolved as
    /// true.
    /// </summary>
    public struct LookupResult
    {
        /// <summary>
        /// Country name, reserved label, null-code label or formatted unknown message, depending on
        /// which FindCountry path built the result.
        /// </summary>
        private readonly string name;
        /// <summary>
        /// True for every result that did not come from a dictionary hit.
        /// </summary>
        private readonly bool isUnknown;
        /// <summary>
        /// True only for the two reserved-code results.
        /// </summary>
        private readonly bool isPlaceholder;
        /// <summary>
        /// The parameter order is name, isPlaceholder, isUnknown, while the fields are declared in
        /// a different order. Positional arguments at call sites must follow the parameter list:
        /// new(x, false, true) means unknown and not placeholder.
        /// </summary>
        public LookupResult(string name, bool isPlaceholder, bool isUnknown)
        {
            // The fields are readonly, so this constructor is the only place they are set.
            this.name = name;
            this.isPlaceholder = isPlaceholder;
            this.isUnknown = isUnknown;
        }
        /// <summary>
        /// Marked readonly, so calling it on a readonly field such as the cached results makes no
        /// defensive copy of the struct.
        /// </summary>
        public readonly string GetName()
        {
            return name;
        }
        /// <summary>
        /// True for a null code, a reserved code or any code missing from the map.
        /// </summary>
        public readonly bool IsUnknown()
        {
            return isUnknown;
        }
        /// <summary>
        /// Separates the reserved-code results from plain misses, since both of those are also
        /// unknown.
        /// </summary>
        public readonly bool IsPlaceholder()
        {
            return isPlaceholder;
        }
        /// <summary>
        /// Combines both flags: for example, a found code gives !false &amp;&amp; !false, which is
        /// true, and a reserved code gives !true &amp;&amp; !true, which is false. Unlike the other
        /// accessors it is not marked readonly, so calling it on a readonly field works on a copy
        /// of the struct.
        /// </summary>
        public bool IsResolved()
        {
            return !IsUnknown() && !IsPlaceholder();
        }
    }

    /// <summary>
    /// Case-insensitive code map, null until Initialize publishes it and never changed afterwards.
    /// </summary>
    private static ImmutableDictionary<string, CountryInfo> countries;
    /// <summary>
    /// Top of the region tree, set once by Initialize.
    /// </summary>
    private static ContinentInfo rootRegion;
    /// <summary>
    /// Guard that makes Initialize run its body at most once.
    /// </summary>
    private static bool initialized = false;

    /// <summary>
    /// Cached result for the first reserved code, flagged placeholder and unknown. It is built
    /// during static initialization, so StringTable must be usable when the class is first touched.
    /// </summary>
    private static readonly CountryLookup.LookupResult firstReservedResult = new(StringTable.Lookup(-274433788), true, true);

    /// <summary>
    /// Cached result for the second reserved code, with both flags set like the first.
    /// </summary>
    private static readonly CountryLookup.LookupResult secondReservedResult = new(StringTable.Lookup(-274433731), true, true);

    /// <summary>
    /// Cached result for a null code, flagged unknown but not placeholder, the same flags a
    /// generated unknown-code result carries.
    /// </summary>
    private static readonly CountryLookup.LookupResult nullCodeResult = new(StringTable.Lookup(-274417050), false, true);

    /// <summary>
    /// Mutable helper used only during Initialize, so the walk can add entries to a builder through
    /// a method-group callback.
    /// </summary>
    private sealed class CountryBuilder
    {
        /// <summary>
        /// Public field that Initialize assigns right after construction; AddCountry relies on it
        /// already being set.
        /// </summary>
        public ImmutableDictionary<string, CountryInfo>.Builder countriesBuilder;

        /// <summary>
        /// Leaves countriesBuilder null; the caller must assign it before passing AddCountry to the
        /// walk.
        /// </summary>
        public CountryBuilder()
        {
        }

        /// <summary>
        /// Visit callback that keys each entry by its CountryCode.
        /// </summary>
        internal void AddCountry(CountryInfo country)
        {
            // Builder Add rejects a key that is already present with a different value, so this is
            // where duplicate codes, compared without case, would surface as an ArgumentException.
            countriesBuilder.Add(country.CountryCode, country);
        }
    }
}
