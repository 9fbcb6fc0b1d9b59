/*
 * Builds, on the first Initialize call, a fixed three-level tree of Section objects (one Root,
 * Branch sections, and Leaf sections holding NameVariants). Every section name and entry string in
 * that tree is fetched from StringTable.GetPropertyName by numeric id. Initialize then walks the
 * tree depth-first and adds each NameVariants to a case-insensitive immutable dictionary keyed by
 * its GetFirst value. Resolve turns a key into a LookupResult. A dictionary hit yields the entry's
 * GetSecond text flagged as resolved; a null key, two special keys and any other miss yield preset
 * or formatted texts flagged as fallbacks. GetItems, GetRoot and Resolve read this static state,
 * so Initialize has to complete first.
 */
using System;
using System.Collections.Immutable;

/// <summary>
/// All state lives in three static fields shared by every member. Initialize fills labyrinthos and
/// then instances, and the remaining methods only read them, so nothing here changes after the
/// first Initialize call finishes. This class offers no way to add, remove or rebuild entries at
/// run time; changing the catalog means editing the tree literal inside Initialize.
/// </summary>
public static class CatalogRegistry
{
    /// <summary>
    /// Case-insensitive lookup table from each entry's GetFirst value to the entry itself. It stays
    /// null until the last statement of Initialize runs, so GetItems returns null and Resolve has
    /// nothing to look keys up in before then. Because it is an ImmutableDictionary, code that
    /// receives it from GetItems cannot change it; methods such as Add return a new dictionary and
    /// leave this one as it is.
    /// </summary>
    private static ImmutableDictionary<string, NameVariants> instances;

    /// <summary>
    /// Root of the Section tree built in Initialize and returned by GetRoot. Initialize assigns it
    /// before walking it, because the walk starts from GetRoot(). Resolve uses only the flattened
    /// dictionary, while this field keeps the grouping into Branch and Leaf sections for callers of
    /// GetRoot.
    /// </summary>
    private static Section labyrinthos;

    /// <summary>
    /// Once-only guard for Initialize. It starts false, is set to true at the start of the first
    /// call before any building work, and nothing in this class ever sets it back.
    /// </summary>
    private static bool initialized = false;

    /// <summary>
    /// Preset results shared by Resolve, so the StringTable texts for these cases are fetched once,
    /// when the type's static fields are initialized, rather than on each lookup. The constructor
    /// order is (text, isPlaceholder, isFallback), so this one is both a placeholder and a
    /// fallback, and IsResolved returns false for it. Resolve returns it only for one specific key
    /// that is missing from the dictionary.
    /// </summary>
    private static readonly LookupResult _Value = new LookupResult(StringTable.GetPropertyName(-1584546763), true, true);
    /// <summary>
    /// Same flags as _Value, placeholder and fallback both true, but with its own text. Resolve
    /// returns it for a second specific key that is missing from the dictionary.
    /// </summary>
    private static readonly LookupResult _EmptyString = new LookupResult(StringTable.GetPropertyName(-1584546814), true, true);
    /// <summary>
    /// Returned for a null key. Its flags are placeholder false and fallback true, the same pair
    /// Resolve gives an unknown key. Callers that check only the flags therefore cannot tell a null
    /// key from a miss; only the text differs.
    /// </summary>
    private static readonly LookupResult _NullString = new LookupResult(StringTable.GetPropertyName(-1584545813), false, true);

    /// <summary>
    /// Builds the catalog once. It constructs the Section tree, stores its root in labyrinthos,
    /// walks it to fill a dictionary builder, and publishes the frozen dictionary in instances.
    /// Call it before Resolve, ResolveText, GetItems or GetRoot need data; after the first call,
    /// further calls do nothing.
    /// </summary>
    public static void Initialize()
    {
        // Every call after the first returns here without touching the tree or the dictionary. The
        // many StringTable lookups in the tree literal below therefore run only once.
        if (initialized) return;
        // The flag is raised before the build rather than after it. Any nested call to Initialize
        // made while the tree is being built returns at once instead of starting a second build.
        initialized = true;
        // Starts from the empty immutable dictionary, swaps in StringComparer.OrdinalIgnoreCase as
        // the key comparer and opens a mutable builder. Adding every entry through the builder
        // avoids creating a new immutable dictionary per insertion. The comparer chosen here
        // carries over to the dictionary that ToImmutable produces, so lookups in Resolve ignore
        // letter case while comparing characters ordinally, with no culture rules.
        var currents = ImmutableDictionary<string, NameVariants>.Empty.WithComparers(StringComparer.OrdinalIgnoreCase).ToBuilder();
        // Local function used as the per-entry action of the tree walk; it keys each entry by its
        // GetFirst value. Builder Add throws ArgumentException when the key is already present
        // under OrdinalIgnoreCase. Two entries whose GetFirst values match, even only by letter
        // case and even in different Leaf sections, therefore stop Initialize. Nothing else from
        // an entry is used as a key, so ids repeated across entries matter here only if they reach
        // GetFirst.
        void addBrushes(NameVariants brush) => currents.Add(brush.GetFirst(), brush);
        // Declares the whole catalog as one nested literal: a Root section containing five Branch
        // sections, each of which contains Leaf sections. Branch sections take a Section array of
        // children, and Leaf sections take a NameVariants array. Entries receive two or more
        // strings; this class reads only GetFirst, as the key, and GetSecond, as the resolved
        // text. A new entry goes into a Leaf's array, and its key must be unique across the entire
        // tree, not just within that Leaf.
        labyrinthos = new Section(StringTable.GetPropertyName(-1584545795), NodeKind.Root, new Section[]
        {
            new Section(StringTable.GetPropertyName(-1584545807), NodeKind.Branch, new Section[]
            {
                new Section(StringTable.GetPropertyName(-1584545852), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584545837), StringTable.GetPropertyName(-1584545878)),
                    new NameVariants(StringTable.GetPropertyName(-1584545864), StringTable.GetPropertyName(-1584545869)),
                    new NameVariants(StringTable.GetPropertyName(-1584545919), StringTable.GetPropertyName(-1584545896)),
                    new NameVariants(StringTable.GetPropertyName(-1584545943), StringTable.GetPropertyName(-1584545952)),
                    new NameVariants(StringTable.GetPropertyName(-1584545930), StringTable.GetPropertyName(-1584545975)),
                    new NameVariants(StringTable.GetPropertyName(-1584545954), StringTable.GetPropertyName(-1584545967)),
                    new NameVariants(StringTable.GetPropertyName(-1584546011), StringTable.GetPropertyName(-1584545988)),
                    new NameVariants(StringTable.GetPropertyName(-1584546033), StringTable.GetPropertyName(-1584546042)),
                    new NameVariants(StringTable.GetPropertyName(-1584546027), StringTable.GetPropertyName(-1584546068)),
                    new NameVariants(StringTable.GetPropertyName(-1584546052), StringTable.GetPropertyName(-1584546057)),
                    new NameVariants(StringTable.GetPropertyName(-1584546107), StringTable.GetPropertyName(-1584546084)),
                    new NameVariants(StringTable.GetPropertyName(-1584546129), StringTable.GetPropertyName(-1584546138)),
                    new NameVariants(StringTable.GetPropertyName(-1584546124), StringTable.GetPropertyName(-1584546161)),
                    new NameVariants(StringTable.GetPropertyName(-1584546174), StringTable.GetPropertyName(-1584546155)),
                    new NameVariants(StringTable.GetPropertyName(-1584546204), StringTable.GetPropertyName(-1584546177)),
                    new NameVariants(StringTable.GetPropertyName(-1584546227), StringTable.GetPropertyName(-1584546236)),
                    new NameVariants(StringTable.GetPropertyName(-1584546218), StringTable.GetPropertyName(-1584546263)),
                    new NameVariants(StringTable.GetPropertyName(-1584546242), StringTable.GetPropertyName(-1584546255)),
                    new NameVariants(StringTable.GetPropertyName(-1584546300), StringTable.GetPropertyName(-1584546273)),
                    new NameVariants(StringTable.GetPropertyName(-1584546286), StringTable.GetPropertyName(-1584549403))
                }),
                new Section(StringTable.GetPropertyName(-1584549382), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584549434), StringTable.GetPropertyName(-1584549415)),
                    new NameVariants(StringTable.GetPropertyName(-1584549460), StringTable.GetPropertyName(-1584549465)),
                    new NameVariants(StringTable.GetPropertyName(-1584549452), StringTable.GetPropertyName(-1584549489)),
                    new NameVariants(StringTable.GetPropertyName(-1584549524), StringTable.GetPropertyName(-1584549529)),
                    new NameVariants(StringTable.GetPropertyName(-1584549512), StringTable.GetPropertyName(-1584549517)),
                    new NameVariants(StringTable.GetPropertyName(-1584549547), StringTable.GetPropertyName(-1584549588)),
                    new NameVariants(StringTable.GetPropertyName(-1584549579), StringTable.GetPropertyName(-1584549620)),
                    new NameVariants(StringTable.GetPropertyName(-1584549612), StringTable.GetPropertyName(-1584549649)),
                    new NameVariants(StringTable.GetPropertyName(-1584549661), StringTable.GetPropertyName(-1584549638))
                }),
                new Section(StringTable.GetPropertyName(-1584549666), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584549724), StringTable.GetPropertyName(-1584549697)),
                    new NameVariants(StringTable.GetPropertyName(-1584549747), StringTable.GetPropertyName(-1584549756)),
                    new NameVariants(StringTable.GetPropertyName(-1584549741), StringTable.GetPropertyName(-1584549782)),
                    new NameVariants(StringTable.GetPropertyName(-1584549774), StringTable.GetPropertyName(-1584549819)),
                    new NameVariants(StringTable.GetPropertyName(-1584549799), StringTable.GetPropertyName(-1584549808)),
                    new NameVariants(StringTable.GetPropertyName(-1584549852), StringTable.GetPropertyName(-1584549825)),
                    new NameVariants(StringTable.GetPropertyName(-1584549875), StringTable.GetPropertyName(-1584549884)),
                    new NameVariants(StringTable.GetPropertyName(-1584549864), StringTable.GetPropertyName(-1584549869)),
                    new NameVariants(StringTable.GetPropertyName(-1584548895), StringTable.GetPropertyName(-1584548872))
                }),
                new Section(StringTable.GetPropertyName(-1584548921), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584548947), StringTable.GetPropertyName(-1584548956)),
                    new NameVariants(StringTable.GetPropertyName(-1584548939), StringTable.GetPropertyName(-1584548980)),
                    new NameVariants(StringTable.GetPropertyName(-1584548990), StringTable.GetPropertyName(-1584548971)),
                    new NameVariants(StringTable.GetPropertyName(-1584549013), StringTable.GetPropertyName(-1584549022)),
                    new NameVariants(StringTable.GetPropertyName(-1584549041), StringTable.GetPropertyName(-1584549050), StringTable.GetPropertyName(-1584549033))
                }),
                new Section(StringTable.GetPropertyName(-1584549081), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584549070), StringTable.GetPropertyName(-1584549115)),
                    new NameVariants(StringTable.GetPropertyName(-1584549095), StringTable.GetPropertyName(-1584549104)),
                    new NameVariants(StringTable.GetPropertyName(-1584549123), StringTable.GetPropertyName(-1584549132)),
                    new NameVariants(StringTable.GetPropertyName(-1584549177), StringTable.GetPropertyName(-1584549154)),
                    new NameVariants(StringTable.GetPropertyName(-1584549206), StringTable.GetPropertyName(-1584549187)),
                    new NameVariants(StringTable.GetPropertyName(-1584549200), StringTable.GetPropertyName(-1584549237)),
                    new NameVariants(StringTable.GetPropertyName(-1584549217), StringTable.GetPropertyName(-1584549226)),
                    new NameVariants(StringTable.GetPropertyName(-1584549275), StringTable.GetPropertyName(-1584549252)),
                    new NameVariants(StringTable.GetPropertyName(-1584549304), StringTable.GetPropertyName(-1584549309)),
                    new NameVariants(StringTable.GetPropertyName(-1584549295), StringTable.GetPropertyName(-1584549336)),
                    new NameVariants(StringTable.GetPropertyName(-1584549315), StringTable.GetPropertyName(-1584549324)),
                    new NameVariants(StringTable.GetPropertyName(-1584549369), StringTable.GetPropertyName(-1584549346)),
                    new NameVariants(StringTable.GetPropertyName(-1584549358), StringTable.GetPropertyName(-1584548379)),
                    new NameVariants(StringTable.GetPropertyName(-1584548357), StringTable.GetPropertyName(-1584548366)),
                    new NameVariants(StringTable.GetPropertyName(-1584548416), StringTable.GetPropertyName(-1584548389)),
                    new NameVariants(StringTable.GetPropertyName(-1584548444), StringTable.GetPropertyName(-1584548417)),
                    new NameVariants(StringTable.GetPropertyName(-1584548472), StringTable.GetPropertyName(-1584548477))
                })
            }),
            new Section(StringTable.GetPropertyName(-1584548460), NodeKind.Branch, new Section[]
            {
                new Section(StringTable.GetPropertyName(-1584548507), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584548491), StringTable.GetPropertyName(-1584548532)),
                    new NameVariants(StringTable.GetPropertyName(-1584548515), StringTable.GetPropertyName(-1584548524)),
                    new NameVariants(StringTable.GetPropertyName(-1584548546), StringTable.GetPropertyName(-1584548559)),
                    new NameVariants(StringTable.GetPropertyName(-1584548603), StringTable.GetPropertyName(-1584548580)),
                    new NameVariants(StringTable.GetPropertyName(-1584548590), StringTable.GetPropertyName(-1584548635)),
                    new NameVariants(StringTable.GetPropertyName(-1584548614), StringTable.GetPropertyName(-1584548659)),
                    new NameVariants(StringTable.GetPropertyName(-1584548656), StringTable.GetPropertyName(-1584548693)),
                    new NameVariants(StringTable.GetPropertyName(-1584548721), StringTable.GetPropertyName(-1584548730)),
                    new NameVariants(StringTable.GetPropertyName(-1584548755), StringTable.GetPropertyName(-1584548764)),
                    new NameVariants(StringTable.GetPropertyName(-1584548743), StringTable.GetPropertyName(-1584548752)),
                    new NameVariants(StringTable.GetPropertyName(-1584548794), StringTable.GetPropertyName(-1584548775)),
                    new NameVariants(StringTable.GetPropertyName(-1584548818), StringTable.GetPropertyName(-1584548831)),
                    new NameVariants(StringTable.GetPropertyName(-1584548856), StringTable.GetPropertyName(-1584548861)),
                    new NameVariants(StringTable.GetPropertyName(-1584548847), StringTable.GetPropertyName(-1584547864)),
                    new NameVariants(StringTable.GetPropertyName(-1584547845), StringTable.GetPropertyName(-1584547854)),
                    new NameVariants(StringTable.GetPropertyName(-1584547898), StringTable.GetPropertyName(-1584547879)),
                    new NameVariants(StringTable.GetPropertyName(-1584547921), StringTable.GetPropertyName(-1584547930)),
                    new NameVariants(StringTable.GetPropertyName(-1584547919), StringTable.GetPropertyName(-1584547960)),
                    new NameVariants(StringTable.GetPropertyName(-1584547941), StringTable.GetPropertyName(-1584547950)),
                    new NameVariants(StringTable.GetPropertyName(-1584547977), StringTable.GetPropertyName(-1584548018)),
                    new NameVariants(StringTable.GetPropertyName(-1584548008), StringTable.GetPropertyName(-1584548013)),
                    new NameVariants(StringTable.GetPropertyName(-1584548036), StringTable.GetPropertyName(-1584548041)),
                    new NameVariants(StringTable.GetPropertyName(-1584548068), StringTable.GetPropertyName(-1584548073)),
                    new NameVariants(StringTable.GetPropertyName(-1584548101), StringTable.GetPropertyName(-1584548110)),
                    new NameVariants(StringTable.GetPropertyName(-1584548132), StringTable.GetPropertyName(-1584548137)),
                    new NameVariants(StringTable.GetPropertyName(-1584548192), StringTable.GetPropertyName(-1584548165)),
                    new NameVariants(StringTable.GetPropertyName(-1584548208), StringTable.GetPropertyName(-1584548245)),
                    new NameVariants(StringTable.GetPropertyName(-1584548275), StringTable.GetPropertyName(-1584548284)),
                    new NameVariants(StringTable.GetPropertyName(-1584548315), StringTable.GetPropertyName(-1584548292))
                }),
                new Section(StringTable.GetPropertyName(-1584548346), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584551444), StringTable.GetPropertyName(-1584551449)),
                    new NameVariants(StringTable.GetPropertyName(-1584551430), StringTable.GetPropertyName(-1584551475)),
                    new NameVariants(StringTable.GetPropertyName(-1584551460), StringTable.GetPropertyName(-1584551465)),
                    new NameVariants(StringTable.GetPropertyName(-1584551519), StringTable.GetPropertyName(-1584551496)),
                    new NameVariants(StringTable.GetPropertyName(-1584551544), StringTable.GetPropertyName(-1584551549)),
                    new NameVariants(StringTable.GetPropertyName(-1584551536), StringTable.GetPropertyName(-1584551573)),
                    new NameVariants(StringTable.GetPropertyName(-1584551554), StringTable.GetPropertyName(-1584551567)),
                    new NameVariants(StringTable.GetPropertyName(-1584551615), StringTable.GetPropertyName(-1584551592))
                }),
                new Section(StringTable.GetPropertyName(-1584551633), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584551628), StringTable.GetPropertyName(-1584551665)),
                    new NameVariants(StringTable.GetPropertyName(-1584551651), StringTable.GetPropertyName(-1584551660)),
                    new NameVariants(StringTable.GetPropertyName(-1584551701), StringTable.GetPropertyName(-1584551710)),
                    new NameVariants(StringTable.GetPropertyName(-1584551694), StringTable.GetPropertyName(-1584551739)),
                    new NameVariants(StringTable.GetPropertyName(-1584551771), StringTable.GetPropertyName(-1584551748), StringTable.GetPropertyName(-1584551800), StringTable.GetPropertyName(-1584551831))
                }),
                new Section(StringTable.GetPropertyName(-1584551837), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584551857), StringTable.GetPropertyName(-1584551866)),
                    new NameVariants(StringTable.GetPropertyName(-1584551850), StringTable.GetPropertyName(-1584551895)),
                    new NameVariants(StringTable.GetPropertyName(-1584551873), StringTable.GetPropertyName(-1584551882)),
                    new NameVariants(StringTable.GetPropertyName(-1584551931), StringTable.GetPropertyName(-1584551908)),
                    new NameVariants(StringTable.GetPropertyName(-1584551920), StringTable.GetPropertyName(-1584550933)),
                    new NameVariants(StringTable.GetPropertyName(-1584550920), StringTable.GetPropertyName(-1584550925)),
                    new NameVariants(StringTable.GetPropertyName(-1584550975), StringTable.GetPropertyName(-1584550952)),
                    new NameVariants(StringTable.GetPropertyName(-1584551007), StringTable.GetPropertyName(-1584550984)),
                    new NameVariants(StringTable.GetPropertyName(-1584551036), StringTable.GetPropertyName(-1584551009)),
                    new NameVariants(StringTable.GetPropertyName(-1584551022), StringTable.GetPropertyName(-1584551067)),
                    new NameVariants(StringTable.GetPropertyName(-1584551046), StringTable.GetPropertyName(-1584551091)),
                    new NameVariants(StringTable.GetPropertyName(-1584551098), StringTable.GetPropertyName(-1584551079)),
                    new NameVariants(StringTable.GetPropertyName(-1584551122), StringTable.GetPropertyName(-1584551135)),
                    new NameVariants(StringTable.GetPropertyName(-1584551113), StringTable.GetPropertyName(-1584551154))
                })
            }),
            new Section(StringTable.GetPropertyName(-1584551138), NodeKind.Branch, new Section[]
            {
                new Section(StringTable.GetPropertyName(-1584551149), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584551172), StringTable.GetPropertyName(-1584551177)),
                    new NameVariants(StringTable.GetPropertyName(-1584551226), StringTable.GetPropertyName(-1584551207)),
                    new NameVariants(StringTable.GetPropertyName(-1584551256), StringTable.GetPropertyName(-1584551261)),
                    new NameVariants(StringTable.GetPropertyName(-1584551246), StringTable.GetPropertyName(-1584551291)),
                    new NameVariants(StringTable.GetPropertyName(-1584551274), StringTable.GetPropertyName(-1584551319))
                }),
                new Section(StringTable.GetPropertyName(-1584551304), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584551355), StringTable.GetPropertyName(-1584551332), StringTable.GetPropertyName(-1584551344), StringTable.GetPropertyName(-1584551382)),
                    new NameVariants(StringTable.GetPropertyName(-1584551419), StringTable.GetPropertyName(-1584551396)),
                    new NameVariants(StringTable.GetPropertyName(-1584550426), StringTable.GetPropertyName(-1584550407)),
                    new NameVariants(StringTable.GetPropertyName(-1584550451), StringTable.GetPropertyName(-1584550460)),
                    new NameVariants(StringTable.GetPropertyName(-1584550446), StringTable.GetPropertyName(-1584550491)),
                    new NameVariants(StringTable.GetPropertyName(-1584550470), StringTable.GetPropertyName(-1584550515), StringTable.GetPropertyName(-1584550497)),
                    new NameVariants(StringTable.GetPropertyName(-1584550512), StringTable.GetPropertyName(-1584550549), StringTable.GetPropertyName(-1584550539), StringTable.GetPropertyName(-1584550563)),
                    new NameVariants(StringTable.GetPropertyName(-1584550569), StringTable.GetPropertyName(-1584550610), StringTable.GetPropertyName(-1584550595), StringTable.GetPropertyName(-1584550601))
                }),
                new Section(StringTable.GetPropertyName(-1584550625), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584550678), StringTable.GetPropertyName(-1584550659)),
                    new NameVariants(StringTable.GetPropertyName(-1584550672), StringTable.GetPropertyName(-1584550709)),
                    new NameVariants(StringTable.GetPropertyName(-1584581788), StringTable.GetPropertyName(-1584550696)),
                    new NameVariants(StringTable.GetPropertyName(-1584550744), StringTable.GetPropertyName(-1584550749)),
                    new NameVariants(StringTable.GetPropertyName(-1584550732), StringTable.GetPropertyName(-1584550769)),
                    new NameVariants(StringTable.GetPropertyName(-1584550756), StringTable.GetPropertyName(-1584550761)),
                    new NameVariants(StringTable.GetPropertyName(-1584550787), StringTable.GetPropertyName(-1584550796)),
                    new NameVariants(StringTable.GetPropertyName(-1584550842), StringTable.GetPropertyName(-1584550823)),
                    new NameVariants(StringTable.GetPropertyName(-1584550871), StringTable.GetPropertyName(-1584550880)),
                    new NameVariants(StringTable.GetPropertyName(-1584550863), StringTable.GetPropertyName(-1584550904)),
                    new NameVariants(StringTable.GetPropertyName(-1584550886), StringTable.GetPropertyName(-1584549907))
                }),
                new Section(StringTable.GetPropertyName(-1584549917), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584549937), StringTable.GetPropertyName(-1584549946)),
                    new NameVariants(StringTable.GetPropertyName(-1584549936), StringTable.GetPropertyName(-1584549973)),
                    new NameVariants(StringTable.GetPropertyName(-1584549958), StringTable.GetPropertyName(-1584550003)),
                    new NameVariants(StringTable.GetPropertyName(-1584550016), StringTable.GetPropertyName(-1584549989)),
                    new NameVariants(StringTable.GetPropertyName(-1584550033), StringTable.GetPropertyName(-1584550042)),
                    new NameVariants(StringTable.GetPropertyName(-1584550021), StringTable.GetPropertyName(-1584550030)),
                    new NameVariants(StringTable.GetPropertyName(-1584550077), StringTable.GetPropertyName(-1584550054)),
                    new NameVariants(StringTable.GetPropertyName(-1584550098), StringTable.GetPropertyName(-1584550111)),
                    new NameVariants(StringTable.GetPropertyName(-1584550090), StringTable.GetPropertyName(-1584550135))
                }),
                new Section(StringTable.GetPropertyName(-1584550119), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584550166), StringTable.GetPropertyName(-1584550147)),
                    new NameVariants(StringTable.GetPropertyName(-1584550157), StringTable.GetPropertyName(-1584550198)),
                    new NameVariants(StringTable.GetPropertyName(-1584550187), StringTable.GetPropertyName(-1584550228)),
                    new NameVariants(StringTable.GetPropertyName(-1584550238), StringTable.GetPropertyName(-1584550219)),
                    new NameVariants(StringTable.GetPropertyName(-1584550264), StringTable.GetPropertyName(-1584550269)),
                    new NameVariants(StringTable.GetPropertyName(-1584550255), StringTable.GetPropertyName(-1584550296)),
                    new NameVariants(StringTable.GetPropertyName(-1584550275), StringTable.GetPropertyName(-1584550284)),
                    new NameVariants(StringTable.GetPropertyName(-1584550325), StringTable.GetPropertyName(-1584550334)),
                    new NameVariants(StringTable.GetPropertyName(-1584550319), StringTable.GetPropertyName(-1584550360)),
                    new NameVariants(StringTable.GetPropertyName(-1584550337), StringTable.GetPropertyName(-1584550346)),
                    new NameVariants(StringTable.GetPropertyName(-1584550396), StringTable.GetPropertyName(-1584550369)),
                    new NameVariants(StringTable.GetPropertyName(-1584550384), StringTable.GetPropertyName(-1584553493), StringTable.GetPropertyName(-1584553527)),
                    new NameVariants(StringTable.GetPropertyName(-1584553511), StringTable.GetPropertyName(-1584553520)),
                    new NameVariants(StringTable.GetPropertyName(-1584553564), StringTable.GetPropertyName(-1584553537)),
                    new NameVariants(StringTable.GetPropertyName(-1584553592), StringTable.GetPropertyName(-1584553597)),
                    new NameVariants(StringTable.GetPropertyName(-1584553577), StringTable.GetPropertyName(-1584553618)),
                    new NameVariants(StringTable.GetPropertyName(-1584553603), StringTable.GetPropertyName(-1584553612), StringTable.GetPropertyName(-1584553639), StringTable.GetPropertyName(-1584553645), StringTable.GetPropertyName(-1584553689)),
                    new NameVariants(StringTable.GetPropertyName(-1584553673), StringTable.GetPropertyName(-1584553714))
                })
            }),
            new Section(StringTable.GetPropertyName(-1584553726), NodeKind.Branch, new Section[]
            {
                new Section(StringTable.GetPropertyName(-1584553711), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584553732), StringTable.GetPropertyName(-1584553737)),
                    new NameVariants(StringTable.GetPropertyName(-1584553787), StringTable.GetPropertyName(-1584553764), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584553805), StringTable.GetPropertyName(-1584553846), StringTable.GetPropertyName(-1584553832), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584553881), StringTable.GetPropertyName(-1584553858), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584553908), StringTable.GetPropertyName(-1584553913)),
                    new NameVariants(StringTable.GetPropertyName(-1584553899), StringTable.GetPropertyName(-1584553940), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584553949), StringTable.GetPropertyName(-1584553926), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584553976), StringTable.GetPropertyName(-1584553981)),
                    new NameVariants(StringTable.GetPropertyName(-1584553962), StringTable.GetPropertyName(-1584552983), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584553043), StringTable.GetPropertyName(-1584553052))
                }),
                new Section(StringTable.GetPropertyName(-1584553030), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584553088), StringTable.GetPropertyName(-1584553061), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584553113), StringTable.GetPropertyName(-1584553090), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584553140), StringTable.GetPropertyName(-1584553145), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584553131), StringTable.GetPropertyName(-1584553172)),
                    new NameVariants(StringTable.GetPropertyName(-1584553160), StringTable.GetPropertyName(-1584553165), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584553215), StringTable.GetPropertyName(-1584553192)),
                    new NameVariants(StringTable.GetPropertyName(-1584553239), StringTable.GetPropertyName(-1584553248)),
                    new NameVariants(StringTable.GetPropertyName(-1584553226), StringTable.GetPropertyName(-1584553271), StringTable.GetPropertyName(-1584553249), StringTable.GetPropertyName(-1584553264), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584553307), StringTable.GetPropertyName(-1584553284)),
                    new NameVariants(StringTable.GetPropertyName(-1584553330), StringTable.GetPropertyName(-1584553343)),
                    new NameVariants(StringTable.GetPropertyName(-1584553324), StringTable.GetPropertyName(-1584553361), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584553374), StringTable.GetPropertyName(-1584553355), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584553403), StringTable.GetPropertyName(-1584553380)),
                    new NameVariants(StringTable.GetPropertyName(-1584553389), StringTable.GetPropertyName(-1584553430)),
                    new NameVariants(StringTable.GetPropertyName(-1584553463), StringTable.GetPropertyName(-1584553472), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584553449), StringTable.GetPropertyName(-1584552466), StringTable.GetPropertyName(-1584552459), StringTable.GetPropertyName(-1584552511), StringTable.GetPropertyName(-1584552489), StringTable.GetPropertyName(-1584552533), StringTable.GetPropertyName(-1584552528), StringTable.GetPropertyName(-1584552575), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820))
                }),
                new Section(StringTable.GetPropertyName(-1584552552), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584552602), StringTable.GetPropertyName(-1584552583)),
                    new NameVariants(StringTable.GetPropertyName(-1584552625), StringTable.GetPropertyName(-1584552634)),
                    new NameVariants(StringTable.GetPropertyName(-1584552620), StringTable.GetPropertyName(-1584552657)),
                    new NameVariants(StringTable.GetPropertyName(-1584552654), StringTable.GetPropertyName(-1584552699), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584552677), StringTable.GetPropertyName(-1584552686), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820)),
                    new NameVariants(StringTable.GetPropertyName(-1584552734), StringTable.GetPropertyName(-1584552715), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552760), StringTable.GetPropertyName(-1584552765), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552745), StringTable.GetPropertyName(-1584552786)),
                    new NameVariants(StringTable.GetPropertyName(-1584552771), StringTable.GetPropertyName(-1584552780), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552824), StringTable.GetPropertyName(-1584552829)),
                    new NameVariants(StringTable.GetPropertyName(-1584552814), StringTable.GetPropertyName(-1584552859), StringTable.GetPropertyName(-1584552845), StringTable.GetPropertyName(-1584552866)),
                    new NameVariants(StringTable.GetPropertyName(-1584552904), StringTable.GetPropertyName(-1584552909), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552960), StringTable.GetPropertyName(-1584552933)),
                    new NameVariants(StringTable.GetPropertyName(-1584551958), StringTable.GetPropertyName(-1584551939)),
                    new NameVariants(StringTable.GetPropertyName(-1584551952), StringTable.GetPropertyName(-1584551989), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584551976), StringTable.GetPropertyName(-1584551981), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552025), StringTable.GetPropertyName(-1584552002))
                }),
                new Section(StringTable.GetPropertyName(-1584552053), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584552042), StringTable.GetPropertyName(-1584552087), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552065), StringTable.GetPropertyName(-1584552074), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552124), StringTable.GetPropertyName(-1584552097), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552110), StringTable.GetPropertyName(-1584552155), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552133), StringTable.GetPropertyName(-1584552142), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552162), StringTable.GetPropertyName(-1584552175), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552224), StringTable.GetPropertyName(-1584552197)),
                    new NameVariants(StringTable.GetPropertyName(-1584552242), StringTable.GetPropertyName(-1584552255), StringTable.GetPropertyName(-1584552237), StringTable.GetPropertyName(-1584553811), StringTable.GetPropertyName(-1584553820), StringTable.GetPropertyName(-1584552962), StringTable.GetPropertyName(-1584552976), StringTable.GetPropertyName(-1584553019), StringTable.GetPropertyName(-1584552996)),
                    new NameVariants(StringTable.GetPropertyName(-1584552287), StringTable.GetPropertyName(-1584552264))
                })
            }),
            new Section(StringTable.GetPropertyName(-1584552310), NodeKind.Branch, new Section[]
            {
                new Section(StringTable.GetPropertyName(-1584552296), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584552342), StringTable.GetPropertyName(-1584552323)),
                    new NameVariants(StringTable.GetPropertyName(-1584552371), StringTable.GetPropertyName(-1584552380)),
                    new NameVariants(StringTable.GetPropertyName(-1584552362), StringTable.GetPropertyName(-1584552407))
                }),
                new Section(StringTable.GetPropertyName(-1584552396), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584552444), StringTable.GetPropertyName(-1584552417)),
                    new NameVariants(StringTable.GetPropertyName(-1584552432), StringTable.GetPropertyName(-1584555541)),
                    new NameVariants(StringTable.GetPropertyName(-1584555529), StringTable.GetPropertyName(-1584555570)),
                    new NameVariants(StringTable.GetPropertyName(-1584555561), StringTable.GetPropertyName(-1584555602)),
                    new NameVariants(StringTable.GetPropertyName(-1584555596), StringTable.GetPropertyName(-1584555633))
                }),
                new Section(StringTable.GetPropertyName(-1584555619), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584555676), StringTable.GetPropertyName(-1584555649)),
                    new NameVariants(StringTable.GetPropertyName(-1584555664), StringTable.GetPropertyName(-1584555701)),
                    new NameVariants(StringTable.GetPropertyName(-1584555688), StringTable.GetPropertyName(-1584555693)),
                    new NameVariants(StringTable.GetPropertyName(-1584555720), StringTable.GetPropertyName(-1584555725)),
                    new NameVariants(StringTable.GetPropertyName(-1584555774), StringTable.GetPropertyName(-1584555755)),
                    new NameVariants(StringTable.GetPropertyName(-1584555799), StringTable.GetPropertyName(-1584555808)),
                    new NameVariants(StringTable.GetPropertyName(-1584555839), StringTable.GetPropertyName(-1584555816))
                }),
                new Section(StringTable.GetPropertyName(-1584555860), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584555851), StringTable.GetPropertyName(-1584555892)),
                    new NameVariants(StringTable.GetPropertyName(-1584555873), StringTable.GetPropertyName(-1584555882)),
                    new NameVariants(StringTable.GetPropertyName(-1584555905), StringTable.GetPropertyName(-1584555914)),
                    new NameVariants(StringTable.GetPropertyName(-1584555966), StringTable.GetPropertyName(-1584555947)),
                    new NameVariants(StringTable.GetPropertyName(-1584555984), StringTable.GetPropertyName(-1584556021)),
                    new NameVariants(StringTable.GetPropertyName(-1584556016), StringTable.GetPropertyName(-1584555029)),
                    new NameVariants(StringTable.GetPropertyName(-1584555021), StringTable.GetPropertyName(-1584555062)),
                    new NameVariants(StringTable.GetPropertyName(-1584555096), StringTable.GetPropertyName(-1584555101)),
                    new NameVariants(StringTable.GetPropertyName(-1584555124), StringTable.GetPropertyName(-1584555129)),
                    new NameVariants(StringTable.GetPropertyName(-1584555167), StringTable.GetPropertyName(-1584555144)),
                    new NameVariants(StringTable.GetPropertyName(-1584555184), StringTable.GetPropertyName(-1584555860)),
                    new NameVariants(StringTable.GetPropertyName(-1584555221), StringTable.GetPropertyName(-1584555230)),
                    new NameVariants(StringTable.GetPropertyName(-1584555281), StringTable.GetPropertyName(-1584555290)),
                    new NameVariants(StringTable.GetPropertyName(-1584555313), StringTable.GetPropertyName(-1584555322))
                }),
                new Section(StringTable.GetPropertyName(-1584555350), NodeKind.Leaf, new NameVariants[]
                {
                    new NameVariants(StringTable.GetPropertyName(-1584555334), StringTable.GetPropertyName(-1584555379)),
                    new NameVariants(StringTable.GetPropertyName(-1584555368), StringTable.GetPropertyName(-1584555373)),
                    new NameVariants(StringTable.GetPropertyName(-1584555396), StringTable.GetPropertyName(-1584555401)),
                    new NameVariants(StringTable.GetPropertyName(-1584555428), StringTable.GetPropertyName(-1584555433)),
                    new NameVariants(StringTable.GetPropertyName(-1584555480), StringTable.GetPropertyName(-1584555485)),
                    new NameVariants(StringTable.GetPropertyName(-1584555512), StringTable.GetPropertyName(-1584555517)),
                    new NameVariants(StringTable.GetPropertyName(-1584555497), StringTable.GetPropertyName(-1584554514)),
                    new NameVariants(StringTable.GetPropertyName(-1584554500), StringTable.GetPropertyName(-1584554505)),
                    new NameVariants(StringTable.GetPropertyName(-1584554549), StringTable.GetPropertyName(-1584554558)),
                    new NameVariants(StringTable.GetPropertyName(-1584554543), StringTable.GetPropertyName(-1584554584))
                })
            })
        });
        // Walks the tree just built and feeds every entry to addBrushes. This line must stay after
        // the assignment of labyrinthos, since GetRoot reads that field and would otherwise hand a
        // null section to addBrushesFor.
        addBrushesFor(GetRoot(), addBrushes);
        // Freezes the builder into the dictionary that Resolve and GetItems read. Until this
        // assignment runs, instances is still null. If the walk throws on a duplicate key, this
        // line is not reached.
        instances = currents.ToImmutable();
    }

    /// <summary>
    /// Recursive depth-first walk. For each section it first passes that section's own Collection
    /// entries to the action, then descends into each of its Subtypes in turn, finishing one
    /// subtree before starting the next sibling. For this tree that means any entries on Root
    /// first, then Branch one with its own entries, then all entries of its first Leaf, its second
    /// Leaf and so on, then Branch two. Recursion goes as deep as the tree, three levels here. The
    /// order decides only which of two clashing entries is the one whose Add throws, not what the
    /// finished dictionary holds.
    /// </summary>
    private static void addBrushesFor(Section parent, Action<NameVariants> action)
    {
        // This section's own entries are passed on before any of its child sections is visited.
        foreach (var brush in parent.Collection())
            action(brush);
        // Each child is walked completely, including all of its descendants, before the loop moves
        // on to the next child.
        foreach (var subtype in parent.Subtypes())
            addBrushesFor(subtype, action);
    }

    /// <summary>
    /// Shorthand for Resolve(key).GetText(). It drops both flags, so callers get some text for
    /// every input, including null and unknown keys, but cannot tell a real entry from fallback
    /// text. Use Resolve when that difference matters.
    /// </summary>
    public static string ResolveText(string key) => Resolve(key).GetText();

    /// <summary>
    /// Maps a key to a LookupResult in a fixed order: null check, then dictionary lookup, then the
    /// two special keys, then a formatted fallback. Worked cases: a key stored in the dictionary,
    /// in any letter case, returns its GetSecond text with IsResolved true. Null returns
    /// _NullString. A missing key equal to one of the two special strings returns _Value or
    /// _EmptyString. Any other missing key returns newly formatted text with IsFallback true and
    /// IsPlaceholder false.
    /// </summary>
    public static LookupResult Resolve(string key)
    {
        // Null is handled before the dictionary is consulted. A null key therefore never reaches
        // the lookup and always gets the shared _NullString result, even before Initialize has
        // run.
        if (key == null)
            return _NullString;
        // Case-insensitive lookup through the dictionary's OrdinalIgnoreCase comparer. A missing
        // key yields the default value, which the next check treats as a miss. This line depends
        // on instances having been filled by Initialize.
        var item = ImmutableDictionary.GetValueOrDefault(GetItems(), key);
        // Only keys absent from the dictionary reach the special-case checks. A catalog entry
        // whose key equals one of the special strings would therefore take precedence over them.
        if (item == null)
        {
            // This comparison uses string ==, which is ordinal and case-sensitive, unlike the
            // dictionary lookup above. A key that differs from the special string only in letter
            // case skips this branch and ends up with the formatted fallback instead of _Value.
            if (key == StringTable.GetPropertyName(-1584576413))
                return _Value;
            // Same ordinal, case-sensitive test, applied to the second special string. Both
            // special cases return shared preset results, so their texts come from the static
            // fields and never contain the key.
            if (key == StringTable.GetPropertyName(-1584576390))
                return _EmptyString;
            // Any other miss gets a new result whose text is built by string.Format from a
            // StringTable format string, with the key as its only argument. It is flagged as a
            // fallback but not a placeholder, so IsResolved is false. For example, an unknown key
            // "abc" yields that format applied to "abc", with IsFallback true and IsPlaceholder
            // false. The text is formatted again on every such call.
            return new LookupResult(string.Format(StringTable.GetPropertyName(-1584554576), key), false, true);
        }
        // A hit returns the entry's GetSecond text with both flags false, the only path on which
        // IsResolved is true. The text comes from the entry, not from the key, so "Key" and "KEY"
        // resolve to the same stored text.
        return new LookupResult(item.GetSecond(), false, false);
    }

    /// <summary>
    /// Exposes the shared dictionary itself; it is null before Initialize completes. Being
    /// immutable, it can be handed out directly without copying, and callers cannot alter what
    /// Resolve sees.
    /// </summary>
    public static ImmutableDictionary<string, NameVariants> GetItems() => instances;

    /// <summary>
    /// Exposes the tree root built in Initialize, which also uses this accessor to start its walk.
    /// Returns null before Initialize has assigned labyrinthos.
    /// </summary>
    public static Section GetRoot() => labyrinthos;

    /// <summary>
    /// Outcome of Resolve: the text plus two flags saying how it was produced. Resolve produces
    /// three flag pairs: both false for a dictionary hit, fallback only for a null or unknown key,
    /// and both true for the two special keys. A default(LookupResult), which Resolve never
    /// returns, has null text and both flags false, so its IsResolved reports true.
    /// </summary>
    public struct LookupResult
    {
        /// <summary>
        /// Text handed back to callers. For a hit it is the entry's GetSecond value; otherwise it
        /// is a StringTable text or a formatted string.
        /// </summary>
        private readonly string text;
        /// <summary>
        /// True for every result Resolve builds except a dictionary hit. It is declared before
        /// isPlaceholder, the reverse of the constructor's parameter order.
        /// </summary>
        private readonly bool isFallback;
        /// <summary>
        /// True only for the two special-key presets, _Value and _EmptyString.
        /// </summary>
        private readonly bool isPlaceholder;

        /// <summary>
        /// Parameters come as (text, isPlaceholder, isFallback). Every call site passes the two
        /// flags as positional bool literals, so swapping them still compiles but moves results
        /// into the wrong category. For example, _NullString's (…, false, true) means not a
        /// placeholder, but a fallback.
        /// </summary>
        public LookupResult(string text, bool isPlaceholder, bool isFallback)
        {
            this.text = text;
            // Fields are assigned by name, so the differing declaration order of the fields does
            // not change which flag receives which argument.
            this.isPlaceholder = isPlaceholder;
            this.isFallback = isFallback;
        }

        /// <summary>
        /// Returns the stored text unchanged. It is marked readonly, like the two flag getters, so
        /// it can be called on a readonly instance without the compiler copying the struct first.
        /// </summary>
        public readonly string GetText() => text;

        /// <summary>
        /// Reports whether the text came from a preset or from the formatted miss text rather than
        /// from a catalog entry.
        /// </summary>
        public readonly bool IsFallback() => isFallback;

        /// <summary>
        /// Reports whether the result is one of the two special-key presets.
        /// </summary>
        public readonly bool IsPlaceholder() => isPlaceholder;

        /// <summary>
        /// Combines the two getters: true only when neither flag is set. Traced through Resolve's
        /// paths: a hit gives false and false, so true. A null or unknown key gives false and true,
        /// so false. The special keys give true and true, so false.
        /// </summary>
        public bool IsResolved() => !IsFallback() && !IsPlaceholder();
    }
}
