/// <summary>
/// Gathers the helpers behind a client: an immutable named group of setting models, a reader that
/// decrypts length-prefixed frames through its counter-mode base class, two value-equal generic
/// pairs, MD5 digests over string pairs, a GeoIP resolver, a table of strings loaded from an
/// embedded resource, an event publisher over a transport hub, and a mutable int holder. Pair,
/// BlacklistPair, HashUtil and EventPublisher take their literal text from StringResolver, whose
/// static cache and lazily opened resource reader are shared by every caller. GeoIpResolver parks
/// lookups in a shared map until a non-null country database arrives, then completes them; lookups
/// made after that are answered at once.
/// </summary>
internal sealed class NamedItemGroup
{
    private readonly string name;

    private readonly string title;

    /// <summary>
    /// Stored exactly as passed in; an ImmutableList cannot be changed through this reference, so
    /// GetItems can hand it out without copying.
    /// </summary>
    private readonly System.Collections.Immutable.ImmutableList<Obvilin.Client.Core.ExportableSettingModel> items;

    /// <summary>
    /// No argument is checked, so null name, title or items are kept and later returned as null.
    /// </summary>
    public NamedItemGroup(string name, string title, System.Collections.Immutable.ImmutableList<Obvilin.Client.Core.ExportableSettingModel> items)
    {
      this.name = name;
      this.title = title;
      this.items = items;
    }

    public string GetTitle()
    {
      return this.title;
    }

    public string GetName()
    {
      return this.name;
    }

    public System.Collections.Immutable.ImmutableList<Obvilin.Client.Core.ExportableSettingModel> GetItems()
    {
      return this.items;
    }
}
/// <summary>
/// Both read paths run bytes through the inherited Transform with false: ReadFrame pulls one frame
/// from a stream, and DecodeFrame takes a whole frame already in memory.
/// </summary>
internal sealed class FrameReader : AesCounterModeFrame
{
    public FrameReader(byte[] key, long nonce)
      : base(key, nonce)
    {
    }

    /// <summary>
    /// Two passes over the same header: the 4 prefix bytes are transformed alone to learn the
    /// length, and then the whole frame, header included, is transformed again.
    /// </summary>
    public byte[] ReadFrame(StreamBase stream, IPayloadInfo info)
    {
      byte[] header = new byte[4];
      FrameReader.FillBuffer(stream, header, 0, header.Length);
      // The decoded prefix is little-endian; decoded bytes 10 00 00 00 give a payload length of
      // 16.
      int payloadLength = ReadInt32LittleEndian(this.Transform(header, false), 0);
      // Rejecting negative lengths here keeps FrameLength and the allocation below from seeing
      // them.
      if (payloadLength < 0)
        throw new System.IO.InvalidDataException();
      // FrameLength turns the payload length into the full frame length on the wire, prefix included,
      // so it must be at least the 4 header bytes.
      int frameLength = FrameLength(payloadLength);
      if (frameLength < 4)
        throw new System.IO.InvalidDataException();
      // Bytes still on the wire after the prefix; if FrameLength(16) returned 36, 32 more bytes
      // are read into offsets 4 to 35.
      int remaining = frameLength - 4;
      // The frame buffer holds the whole frame. The body is read in after offset 4, and the raw
      // header is copied back to the front so Transform sees the same bytes the sender encrypted.
      byte[] frame = new byte[frameLength];
      FrameReader.FillBuffer(stream, frame, 4, remaining);
      System.Buffer.BlockCopy(header, 0, frame, 0, 4);
      byte[] decoded = this.Transform(frame, false);
      // The decoded frame must hold the 4-byte prefix plus the full payload, and only those
      // payload bytes are copied out; any further bytes are dropped.
      if (decoded == null || decoded.Length - 4 < payloadLength)
        throw new System.IO.InvalidDataException();
      byte[] payload = new byte[payloadLength];
      System.Buffer.BlockCopy(decoded, 4, payload, 0, payloadLength);
      return payload;
    }

    /// <summary>
    /// Unlike ReadFrame, the length comes from the prefix of the transformed buffer, and the whole
    /// input is transformed in one call.
    /// </summary>
    public byte[] DecodeFrame(byte[] data)
    {
      byte[] decoded = this.Transform(data, false);
      if (decoded == null || decoded.Length < 4)
        throw new System.IO.InvalidDataException();
      int payloadLength = ReadInt32LittleEndian(decoded, 0);
      // With 20 decoded bytes, a length of 16 fits exactly after the prefix, while 17 is rejected.
      if (payloadLength < 0 || decoded.Length - 4 < payloadLength)
        throw new System.IO.InvalidDataException();
      byte[] payload = new byte[payloadLength];
      System.Buffer.BlockCopy(decoded, 4, payload, 0, payloadLength);
      return payload;
    }

    /// <summary>
    /// A null count means everything from offset to the end of the buffer. The loop advances offset
    /// and shrinks left by each read and ends when Read returns 0, which also happens once left
    /// reaches 0. A stream that ends early raises no error and leaves the unread bytes zero.
    /// </summary>
    private static void FillBuffer(StreamBase stream, byte[] buffer, int offset, int? count)
    {
      int read;
      for (int left = count ?? buffer.Length - offset; (read = stream.Read(buffer, offset, left)) > 0; left -= read)
        offset += read;
    }
}
/// <summary>
/// Holds two values with value semantics: two instances are equal when both components are equal
/// under their default comparers.
/// </summary>
internal sealed class Pair<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [System.Diagnostics.DebuggerHidden]
    public Pair(T0 first, T1 second)
    {
      this.first = first;
      this.second = second;
    }

    /// <summary>
    /// The first value is exposed through this method, while the second is exposed through the
    /// Second property.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public T0 GetFirst()
    {
      return this.first;
    }

    public T1 Second
    {
      get
      {
        return this.second;
      }
    }

    /// <summary>
    /// The two values sit between three pieces of text from StringResolver; a null value appends
    /// nothing, because StringBuilder.Append skips a null object.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append(StringResolver.GetString(2036265675));
      stringBuilder.Append(this.first);
      stringBuilder.Append(StringResolver.GetString(2036267757));
      stringBuilder.Append(this.second);
      stringBuilder.Append(StringResolver.GetString(2036266016));
      return stringBuilder.ToString();
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
      Pair<T0, T1> other = obj as Pair<T0, T1>;
      if (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first))
        return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second);
      
      return false;
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
      // Starts from a fixed seed, multiplies the running value and adds each component's hash, so
      // equal pairs hash alike and swapping first and second usually changes the hash.
      int num = 1537880511;
      int hashCode = -1521134295 * num + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first);
      return -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
    }
}
/// <summary>
/// Same structure as Pair, but with its own seed and its own separator text; the public property
/// anyBlacklist returns the blacklist field.
/// </summary>
internal sealed class BlacklistPair<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 key;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 blacklist;

    [System.Diagnostics.DebuggerHidden]
    public BlacklistPair(T0 key, T1 anyBlacklist)
    {
      this.key = key;
      this.blacklist = anyBlacklist;
    }

    public T0 Key
    {
      get
      {
        return this.key;
      }
    }

    public T1 anyBlacklist
    {
      get
      {
        return this.blacklist;
      }
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append(StringResolver.GetString(2036265957));
      stringBuilder.Append(this.key);
      stringBuilder.Append(StringResolver.GetString(2036267818));
      stringBuilder.Append(this.blacklist);
      stringBuilder.Append(StringResolver.GetString(2036266016));
      return stringBuilder.ToString();
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
      // Equality needs the same closed generic type and equal key and blacklist values, compared
      // in that order.
      BlacklistPair<T0, T1> other = obj as BlacklistPair<T0, T1>;
      if (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.key, other.key))
        return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.blacklist, other.blacklist);
      
      return false;
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
      // Uses the same combining scheme as Pair with a different seed, so identical values give
      // different hashes in the two types.
      int num = 188056123;
      int hashCode = -1521134295 * num + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.key);
      return -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.blacklist);
    }
}
public static class HashUtil
{
    /// <summary>
    /// Sorts the pairs by Item1 with OrderBy, which is stable, so pairs with the same Item1 keep
    /// their input order. Each pair becomes Item1, a separator and Item2; the entries are joined,
    /// encoded as UTF-16LE and hashed, and the hash is lower-cased. An empty array hashes the empty
    /// string, and a null array throws from OrderBy.
    /// </summary>
    public static string ComputeSortedMd5(System.Tuple<string, string>[] pairs)
    {
      string str = string.Join(StringResolver.GetString(2036214909), System.Linq.Enumerable.Select<System.Tuple<string, string>, string>((System.Collections.Generic.IEnumerable<System.Tuple<string, string>>) System.Linq.Enumerable.OrderBy<System.Tuple<string, string>, string>((System.Collections.Generic.IEnumerable<System.Tuple<string, string>>) pairs, (System.Func<System.Tuple<string, string>, string>) (c => c.Item1)), (System.Func<System.Tuple<string, string>, string>) (d => d.Item1 + StringResolver.GetString(2036255052) + d.Item2)));
      return Obvilin.ClientCommon.Core.MD.GetMD5Hash(System.Text.Encoding.Unicode.GetBytes(str)).ToLowerInvariant();
    }

    /// <summary>
    /// Joins the two strings with a separator before hashing; string concatenation treats a null
    /// argument as empty, so null and "" give the same digest.
    /// </summary>
    public static string ComputeMd5(string first, string second)
    {
      string s = first + StringResolver.GetString(2036248823) + second;
      return Obvilin.ClientCommon.Core.MD.GetMD5Hash(System.Text.Encoding.Unicode.GetBytes(s)).ToLowerInvariant();
    }
}
/// <summary>
/// Answers country lookups by IP address; requests made before any database is available wait in
/// pending until the observable supplies one.
/// </summary>
internal sealed class GeoIpResolver
{
    /// <summary>
    /// Holds one completion source per unresolved address, so concurrent requests for the same
    /// address share one task until it is resolved.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<System.Net.IPAddress, System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult>> pending = new System.Collections.Concurrent.ConcurrentDictionary<System.Net.IPAddress, System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult>>();
    /// <summary>
    /// Stays null until the first non-null value arrives; it is written by the subscription
    /// callback and read by LookupAsync and the GetOrAdd factory.
    /// </summary>
    private Obvilin.ClientCommon.Core.IGeographicalCountryLookup lookup;

    public GeoIpResolver(Obvilin.ClientCommon.CurrentValue<Obvilin.ClientCommon.Core.IGeographicalCountryLookup> lookupSource)
    {
      // Nulls are filtered out, so a later null never clears a database already set. Every new
      // value replaces the previous one and then drains pending; enumerating a
      // ConcurrentDictionary while removing from it is allowed.
      System.ObservableExtensions.Subscribe<Obvilin.ClientCommon.Core.IGeographicalCountryLookup>(System.Reactive.Linq.Observable.Where<Obvilin.ClientCommon.Core.IGeographicalCountryLookup>(lookupSource.Observable, b => b != null), e =>
      {
        this.lookup = e;
        foreach (System.Collections.Generic.KeyValuePair<System.Net.IPAddress, System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult>> item in this.pending)
        {
          System.Net.IPAddress key = item.Key;
          System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult> source;
          // Each waiting request is taken out of the map as it is completed, so the map keeps only
          // still-unanswered addresses.
          if (this.pending.TryRemove(key, out source))
            this.Resolve(key, source);
        }
      });
    }

    /// <summary>
    /// The closure carries the address into the GetOrAdd factory and reports back whether that
    /// factory resolved the task on the spot.
    /// </summary>
    public System.Threading.Tasks.Task<Obvilin.ClientCommon.GeoIPResult> LookupAsync(System.Net.IPAddress address)
    {
      GeoIpResolver.LookupClosure closure = new GeoIpResolver.LookupClosure();
      closure.owner = this;
      closure.address = address;
      closure.resolvedInline = false;
      // If an entry for this address already exists, the factory does not run and the caller gets
      // the existing shared task.
      System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult> source = this.pending.GetOrAdd(closure.address, new System.Func<System.Net.IPAddress, System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult>>(closure.CreatePendingLookup));
      // When the database was already present, the factory resolved the task immediately; when it
      // arrived meanwhile, the entry is resolved here. The entry is removed so pending holds only
      // unresolved requests.
      if (closure.resolvedInline || this.lookup != null)
      {
        System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult> removed;
        // The IsCompleted guard stops a second SetResult on a source the factory already
        // completed, because TaskCompletionSource.SetResult throws when called twice.
        if (this.pending.TryRemove(closure.address, out removed) && !removed.Task.IsCompleted)
          this.Resolve(closure.address, removed);
      }
      return source.Task;
    }

    /// <summary>
    /// Needs lookup to be non-null; callers remove the source from pending first, so each source is
    /// completed by only one path. The result carries the address text, the country code, and the
    /// name from SharedCountryInfo or its fallback text.
    /// </summary>
    private System.Threading.Tasks.Task<Obvilin.ClientCommon.GeoIPResult> Resolve(System.Net.IPAddress address, System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult> source)
    {
      string code = this.lookup.LookupCountryCodeForIPAddress(address);
      string nameOrFallbackString = Obvilin.ClientCommon.Core.SharedCountryInfo.GetCountryNameOrFallbackString(code);
      Obvilin.ClientCommon.GeoIPResult geoIpResult = new Obvilin.ClientCommon.GeoIPResult(address.ToString(), code, nameOrFallbackString);
      source.SetResult(geoIpResult);
      return source.Task;
    }

    /// <summary>
    /// Factory state for GetOrAdd; resolvedInline lets LookupAsync know the source was completed
    /// while it was being created.
    /// </summary>
    private sealed class LookupClosure
    {
      public bool resolvedInline;
      public GeoIpResolver owner;
      public System.Net.IPAddress address;

      /// <summary>
      /// The key argument is ignored; the stored address is used instead, and it is the same value
      /// GetOrAdd was called with.
      /// </summary>
      public System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult> CreatePendingLookup(System.Net.IPAddress key)
      {
        System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult> source = new System.Threading.Tasks.TaskCompletionSource<Obvilin.ClientCommon.GeoIPResult>();
        if (this.owner.lookup != null)
        {
          this.resolvedInline = true;
          this.owner.Resolve(this.address, source);
        }
        return source;
      }
    }
}
internal static partial class StringResolver
{
    /// <summary>
    /// Opened from a manifest resource on the first cache miss, and closed and cleared once the
    /// cache reaches a set size.
    /// </summary>
    private static StringResolver.ResourceReader reader;
    /// <summary>
    /// Maps ids to decoded strings and also serves as the lock object for GetString.
    /// </summary>
    private static System.Collections.Generic.Dictionary<int, string> cache;
    /// <summary>
    /// Records how the caller was classified, by the static constructor and by DecodeString;
    /// DecodeString tests these bits when it sets state.
    /// </summary>
    private static StringResolver.CallerFlags callerFlags;
    /// <summary>
    /// The public key token of the executing assembly, or null when it has none; it is mixed into
    /// decoded bytes.
    /// </summary>
    private static byte[] keyToken;
    /// <summary>
    /// Read when the resource header gives no shared key; a value of -1 means each entry stores its
    /// own key length.
    /// </summary>
    private static short sharedKeyLength;
    /// <summary>
    /// Set by the static constructor and used once by the first decode, which then resets it to
    /// zero.
    /// </summary>
    private static int seedAdjustment;
    /// <summary>
    /// Derived during setup; it sets where each entry is read from and masks every per-entry key.
    /// </summary>
    private static int seed;
    private static byte[] sharedKey;
    /// <summary>
    /// A running value built from the setup steps; later comparisons on it decide which decoding
    /// branches are taken.
    /// </summary>
    private static int state;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static StringResolver()
    {
      int baseKey = -703724805;
      int mixKey = -110553467 ^ baseKey;
      StringResolver.cache = new System.Collections.Generic.Dictionary<int, string>(91562524 - baseKey ^ mixKey);
      int skipFrames = 2;
      // Skipping two frames and then taking frame 0 looks two frames above; if that frame is not
      // available, frame 1 of a full trace is used instead.
      System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(skipFrames, false);
      skipFrames -= 2;
      System.Diagnostics.StackFrame frame = stackTrace.GetFrame(skipFrames);
      int index = skipFrames;
      if (frame == null)
      {
        stackTrace = new System.Diagnostics.StackTrace();
        index = 1;
        frame = stackTrace.GetFrame(index);
      }
      int adjustment = ~-(-~~-(-~-~~(baseKey + -1714873570 + mixKey))) ^ ~-~-(-~~-~-~(-1741637279 - baseKey ^ mixKey));
      System.Reflection.MethodBase method = frame == null ? (System.Reflection.MethodBase) null : frame.GetMethod();
      if (frame != null)
        adjustment ^= -~-~~-(-~~((baseKey ^ -895281532) - mixKey));
      System.Type declaringType = method == null ? (System.Type) null : method.DeclaringType;
      if (declaringType == typeof (System.RuntimeMethodHandle))
      {
        adjustment ^= (91560532 - baseKey ^ mixKey) + skipFrames;
        StringResolver.callerFlags = StringResolver.CallerFlags.Reflection | StringResolver.callerFlags;
      }
      else if (declaringType == null)
      {
        if (StringResolver.IsTrustedCaller(stackTrace, index))
        {
          adjustment ^= -~~-(-~-~~(baseKey + -91583836 + mixKey)) - skipFrames;
          StringResolver.callerFlags = StringResolver.CallerFlags.Trusted | StringResolver.callerFlags;
        }
        else
        {
          adjustment ^= -~-~~-(-~~(110524878 ^ baseKey ^ mixKey));
          StringResolver.callerFlags = StringResolver.CallerFlags.Untrusted | StringResolver.callerFlags;
        }
      }
      else
      {
        adjustment ^= ~-(-~~-~-~(1498985372 + baseKey - mixKey)) - skipFrames;
        StringResolver.callerFlags |= StringResolver.CallerFlags.Trusted;
      }
      StringResolver.seedAdjustment += adjustment;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
      System.Collections.Generic.Dictionary<int, string> strings = StringResolver.cache;
      System.Threading.Monitor.Enter((object) strings);
      try
      {
        string str;
        if (StringResolver.cache.TryGetValue(id, out str))
          return str;
        return StringResolver.DecodeString(id, true);
      }
      finally
      {
        System.Threading.Monitor.Exit((object) strings);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string DecodeString(int id, bool cacheResult)
    {
      int key = 1947115993;
      int key2 = -548158795 ^ key;
      string result = (string) null;
      bool redirected = false;
      while (true)
      {
        // After a redirect, id holds the target id, so a target that is already cached is returned
        // without reading the stream again.
        if (redirected && StringResolver.cache.TryGetValue(id, out result))
          return result;
        int seedValue;
        if (StringResolver.reader == null)
        {
          System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
          StringResolver.state |= -525562563 + key + key2;
          System.Text.StringBuilder resourceName = new System.Text.StringBuilder();
          int part = key ^ -11279696 ^ key2;
          resourceName.Append((char) (part >> 16)).Append((char) part);
          part = 1064248653 - key - key2;
          resourceName.Append((char) part).Append((char) (part >> 16));
          part = 390635925 + key ^ key2;
          resourceName.Append((char) (part >> 16)).Append((char) part);
          part = (key ^ -1083825492) - key2;
          resourceName.Append((char) part).Append((char) (part >> 16));
          part = key + 390570382 ^ key2;
          resourceName.Append((char) part).Append((char) (part >> 16));
          part = -927900049 - key + key2;
          resourceName.Append((char) part);
          // The resource name is built from character pairs taken from the halves of values
          // computed from the local keys.
          System.IO.Stream manifestResourceStream = assembly.GetManifestResourceStream(resourceName.ToString());
          int skipFrames = 2;
          System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(skipFrames, false);
          StringResolver.state ^= -548152333 ^ key ^ key2 | skipFrames;
          skipFrames -= 2;
          System.Diagnostics.StackFrame frame = stackTrace.GetFrame(skipFrames);
          int frameIndex = skipFrames;
          if (frame == null)
          {
            stackTrace = new System.Diagnostics.StackTrace();
            frameIndex = 1;
            frame = stackTrace.GetFrame(frameIndex);
          }
          System.Reflection.MethodBase method = frame == null ? (System.Reflection.MethodBase) null : frame.GetMethod();
          StringResolver.state ^= skipFrames + (527173061 - key - key2);
          System.Type declaringType = method == null ? (System.Type) null : method.DeclaringType;
          if (frame == null)
            StringResolver.state ^= (key ^ 548099230) + key2;
          bool flag = declaringType == typeof (System.RuntimeMethodHandle);
          StringResolver.state ^= key + 927908339 ^ key2;
          if (!flag)
          {
            flag = declaringType == null;
            if (flag)
            {
              if (StringResolver.IsTrustedCaller(stackTrace, frameIndex))
                flag = false;
              else
                StringResolver.state ^= (-546432474 ^ key) - key2;
            }
          }
          if (flag == (stackTrace != null))
            StringResolver.state = 32 ^ StringResolver.state;
          StringResolver.state ^= -927901741 - key + key2 | skipFrames + 1;
          StringResolver.reader = new StringResolver.ResourceReader(manifestResourceStream);
          // A nonzero masked length means a shared key follows and serves every entry; zero means
          // a second short follows, giving either a fixed per-entry key length or -1.
          short keyLength = (short) (StringResolver.reader.ReadInt16() ^ (short) ~-(-~~-~-~(548170093 ^ key ^ key2)));
          if (keyLength == 0)
            StringResolver.sharedKeyLength = (short) (StringResolver.reader.ReadInt16() ^ (short) (-~-~~-~-~-~(-927931425 - key + key2)));
          else
            StringResolver.sharedKey = StringResolver.reader.ReadBytes(keyLength);
          System.Reflection.AssemblyName name = StringResolver.GetAssemblyName(assembly);
          StringResolver.keyToken = StringResolver.GetPublicKeyToken(name);
          // seedAdjustment is read and zeroed so the caller adjustment from the static constructor
          // is folded in only once.
          seedValue = StringResolver.seedAdjustment;
          StringResolver.seedAdjustment = 0;
          long guard = TamperGuard.enz();
          // Only the low 32 bits of the TamperGuard.enz value reach the seed.
          seedValue ^= (int) (uint) guard;
          seedValue ^= -1604156369 + key - key2;
          int accumulator = 0;
          int mixer = seedValue;
          int current = 0;
          Iterators.IntSequence sequence = new Iterators.IntSequence(key ^ 548158795 | key2);
          sequence.Salt = mixer;
          IItemEnumerator<int> enumerator = ((IItemCollection<int>) sequence).GetEnumerator();
          try
          {
            // Every item of the sequence updates accumulator and mixer, so the final mixer depends
            // on the whole sequence as salted by the current seed; Refresh is called even if
            // MoveNext throws.
            for (; enumerator.MoveNext(); accumulator += mixer >> 1, mixer ^= accumulator + current)
              current = enumerator.GetCurrent();
          }
          finally
          {
            if (enumerator != null)
              enumerator.Refresh();
          }
          int product = mixer * (key + 927913536 - key2) % (-900166566 - key + key2);
          seedValue ^= (927524997 + key ^ key2) + ~-~-(-~~-(-~~((-548158495 ^ key) - key2)));
          int offset = product + (1521332620 + key ^ key2) ^ (key ^ -1562769601) - key2;
          seedValue ^= -~~-(-~-~~(key + -876700429 + key2));
          seedValue += offset;
          StringResolver.state = StringResolver.state & (-816594169 ^ key) - key2 ^ (927913999 + key ^ key2);
          StringResolver.seed = seedValue;
          if (((int) StringResolver.callerFlags & -~-~~-(-~~-~((key ^ 548158813) + key2))) == 0)
            StringResolver.state = 527198895 - key ^ key2;
        }
        else
          seedValue = StringResolver.seed;
        // When state ends up at this value, a short fixed string built from constants is returned
        // instead of reading any entry.
        if (StringResolver.state == (key ^ -548360449) - key2)
        {
          char[] chArray = new char[3];
          chArray[0] = (char) (-927908155 - key + key2);
          chArray[1] = '0';
          chArray[2] = (char) (-548158739 ^ key ^ key2);
          result = new string(chArray);
          return result;
        }
        int position = id ^ 734950765 - key - key2 ^ seedValue;
        position ^= (415157379 ^ key) + key2;
        // Seeking requires the resource stream to support setting Position.
        StringResolver.reader.GetStream().Position = (long) position;
        byte[] entryKey;
        if (StringResolver.sharedKey != null)
        {
          entryKey = StringResolver.sharedKey;
        }
        else
        {
          // Where the length is read from the entry, it is masked with the entry's own position,
          // so identical stored bytes give different lengths at different offsets.
          short entryKeyLength = StringResolver.sharedKeyLength != (short) -1 ? StringResolver.sharedKeyLength : (short) (StringResolver.reader.ReadInt16() ^ 527169121 - key - key2 ^ position);
          if (entryKeyLength == 0)
          {
            entryKey = (byte[]) null;
          }
          else
          {
            entryKey = StringResolver.reader.ReadBytes(entryKeyLength);
            // Each key byte is XORed with one byte of seed, cycling through its bytes: index 5
            // gives (5 & 3) << 3 = 8, so bits 8 to 15 are used.
            for (int index = 0; index != entryKey.Length; ++index)
              entryKey[index] ^= (byte) (StringResolver.seed >> ((index & 3) << 3));
          }
        }
        int header = StringResolver.reader.ReadInt32() ^ position ^ -~~-~-~-~-~(key ^ 2127632265 ^ key2) ^ seedValue;
        // This header value marks a redirect: the next 4 bytes, taken in the byte order 2, 0, 3, 1
        // from low to high, give another id, and the loop starts over with it.
        if (header == (-927908245 - key | key2))
        {
          byte[] target = StringResolver.reader.ReadBytes(4);
          int mask = key + -2129549357 ^ key2 ^ seedValue;
          id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -mask;
          redirected = true;
          continue;
        }
        // Three header bits mark an ASCII payload, a compressed payload and no caching; the mask
        // on the next line keeps the remaining bits as the byte count.
        bool isAscii = (header & -1620310715 - key - key2) != 0;
        bool isCompressed = (header & (-1621900619 ^ key ^ key2)) != 0;
        bool skipCache = (header & 1464779155 + key - key2) != 0;
        header &= (key ^ 279723338) + key2;
        byte[] buffer = StringResolver.reader.ReadBytes(header);
        byte keyByte = entryKey[1];
        int length = buffer.Length;
        // The chain starts from the length and key byte: a length of 5 with keyByte 2 gives (5 +
        // 11) ^ (7 + 2) = 16 ^ 9 = 25.
        byte previous = (byte) (11 + length ^ 7 + keyByte);
        uint generator = (entryKey[0] | (uint) entryKey[2] << 8) + ((uint) previous << 3);
        ushort random = 0;
        for (int index = 0; index < length; ++index)
        {
          if ((1 & index) == 0)
          {
            // The 32-bit generator steps once every two bytes; its high 16 bits feed two bytes,
            // the low byte first and then the high byte.
            generator = generator * (uint) (527386946 - key - key2) + (uint) (key + 929913814 ^ key2);
            random = (ushort) (generator >> 16);
          }
          byte randomByte = (byte) random;
          random >>= 8;
          byte encrypted = buffer[index];
          // Because + binds tighter than ^, this XORs keyByte, the stored byte, 3 + previous and
          // the keystream byte, where previous is the prior stored byte, so each output depends on
          // the byte before it.
          buffer[index] = (byte) (keyByte ^ encrypted ^ 3 + previous ^ randomByte);
          previous = encrypted;
        }
        // The token layer runs only when the presence of a key token disagrees with this state
        // test; each token byte is rotated left by 3 first, so 0x81 becomes 0x0C, cycling every 8
        // bytes.
        if ((StringResolver.keyToken != null) != (StringResolver.state != (key ^ -545568213) - key2))
        {
          for (int index = 0; index < header; ++index)
          {
            byte tokenByte = StringResolver.keyToken[index & 7];
            tokenByte = (byte) (tokenByte << 3 | tokenByte >> 5);
            buffer[index] = (byte) (buffer[index] ^ tokenByte);
          }
        }
        int check = StringResolver.state - 12;
        int textLength;
        byte[] text;
        if (!isCompressed)
        {
          textLength = header;
          text = buffer;
        }
        else
        {
          // A compressed payload starts with its decoded length in the byte order 2, 3, 0, 1 from
          // low to high, and the packed data begins at offset 4.
          textLength = buffer[2] | buffer[0] << 16 | buffer[3] << 8 | buffer[1] << 24;
          text = new byte[textLength];
          StringResolver.Decompress(buffer, 4, text);
        }
        // The ASCII path widens each byte to a char and only runs when check matches; otherwise
        // the bytes are read as UTF-16LE.
        if (isAscii && check == -525565131 + key + key2)
        {
          char[] chArray = new char[textLength];
          for (int index = 0; index < textLength; ++index)
            chArray[index] = (char) text[index];
          result = new string(chArray);
        }
        else
          result = System.Text.Encoding.Unicode.GetString(text, 0, text.Length);
        check += (527172844 - key ^ key2) + (3 & check) << 5;
        // If check misses this value, the decoded text is replaced by a number formatted with a
        // one-character format string built from the constants.
        if (check != key + 929520173 - key2)
        {
          int number = id + header ^ -926971675 - key + key2 ^ check & (-548157512 ^ key ^ key2);
          System.Text.StringBuilder format = new System.Text.StringBuilder();
          int formatChar = 927908331 + key - key2;
          format.Append((char) (byte) formatChar);
          result = number.ToString(format.ToString());
        }
        // Cached text is interned; once the cache reaches a set count, the reader and keys are
        // released.
        if (!skipCache & cacheResult)
        {
          result = string.Intern(result);
          StringResolver.cache[id] = result;
          if (StringResolver.cache.Count == (key ^ 548144682) + key2)
          {
            StringResolver.reader.Close();
            StringResolver.reader = (StringResolver.ResourceReader) null;
            StringResolver.sharedKey = (byte[]) null;
            StringResolver.keyToken = (byte[]) null;
          }
        }
        return result;
      }
    }

    private static System.Reflection.AssemblyName GetAssemblyName(System.Reflection.Assembly assembly)
    {
      try
      {
        return assembly.GetName();
      }
      catch
      {
        return new System.Reflection.AssemblyName(assembly.FullName);
      }
    }

    private static byte[] GetPublicKeyToken(System.Reflection.AssemblyName name)
    {
      byte[] token = name.GetPublicKeyToken();
      if (token != null && token.Length == 0)
        token = (byte[]) null;
      return token;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller(System.Diagnostics.StackTrace stackTrace, int index)
    {
      System.Diagnostics.StackFrame frame = stackTrace.GetFrame(++index);
      System.Reflection.Assembly assembly = frame != null ? frame.GetMethod()?.DeclaringType?.Assembly : null;
      if (assembly != null)
      {
        byte[] publicKeyToken = StringResolver.GetPublicKeyToken(StringResolver.GetAssemblyName(assembly));
        if (publicKeyToken != null && publicKeyToken.Length == 8 && ((int) publicKeyToken[0] == 183 && (int) publicKeyToken[7] == 137))
          return true;
      }
      do
      {
        frame = stackTrace.GetFrame(++index);
        if (frame == null)
          return false;
        assembly = frame.GetMethod()?.DeclaringType?.Assembly;
      }
      while (assembly == null || !((object) assembly == (object) typeof (StringResolver).Assembly));
      return true;
    }

    private static void Decompress(byte[] input, int offset, byte[] output)
    {
      int written = 0;
      int flags = 0;
      int mask = 128;
      int length = output.Length;
      while (written < length)
      {
        if ((mask <<= 1) == 256)
        {
          mask = 1;
          flags = (int) input[offset++];
        }
        if ((flags & mask) != 0)
        {
          int count = ((int) input[offset] >> 2) + 3;
          int distance = ((int) input[offset] << 8 | (int) input[offset + 1]) & 1023;
          offset += 2;
          // A back-reference before the start of the output stops decoding and leaves the rest of
          // output as zero bytes.
          int source = written - distance;
          if (source < 0)
            break;
          while ((count = count - 1) >= 0 && written < length)
            output[written++] = output[source++];
        }
        else
          output[written++] = input[offset++];
      }
    }

    /// <summary>
    /// Reads little-endian values through a 4-byte scratch buffer and raises EndOfStreamException
    /// when fixed-size reads run short.
    /// </summary>
    private sealed class ResourceReader
    {
      private System.IO.Stream stream;
      private byte[] buffer;

      public ResourceReader(System.IO.Stream stream)
      {
        this.stream = stream;
        this.buffer = new byte[4];
      }

      public System.IO.Stream GetStream()
      {
        return this.stream;
      }

      public short ReadInt16()
      {
        this.Fill(2);
        // Bytes 34 12 give 0x1234.
        return (short) ((int) this.buffer[0] | (int) this.buffer[1] << 8);
      }

      public int ReadInt32()
      {
        this.Fill(4);
        return (int) this.buffer[0] | (int) this.buffer[1] << 8 | (int) this.buffer[2] << 16 | (int) this.buffer[3] << 24;
      }

      private void ThrowEndOfStream()
      {
        throw new System.IO.EndOfStreamException();
      }

      private void Fill(int count)
      {
        int filled = 0;
        if (count == 1)
        {
          int value = this.stream.ReadByte();
          if (value == -1)
            this.ThrowEndOfStream();
          this.buffer[0] = (byte) value;
        }
        else
        {
          int read;
          do
          {
            int remaining = count - filled;
            // Loops because Read may return fewer bytes than asked for; a return of 0 means the
            // stream ended and throws.
            read = this.stream.Read(this.buffer, filled, remaining);
            if (read == 0)
              this.ThrowEndOfStream();
            filled += read;
          }
          while (filled < count);
        }
      }

      /// <summary>
      /// The stream field is cleared before closing, so a second Close does nothing; because the
      /// buffer is dropped, reads after Close fail.
      /// </summary>
      public void Close()
      {
        System.IO.Stream current = this.stream;
        this.stream = (System.IO.Stream) null;
        if (current != null)
          current.Close();
        this.buffer = (byte[]) null;
      }

      /// <summary>
      /// Unlike Fill, reaching the end of the stream is not an error: it returns a shorter array
      /// trimmed to the bytes actually read.
      /// </summary>
      public byte[] ReadBytes(int count)
      {
        if (count < 0)
          throw new System.ArgumentOutOfRangeException();
        byte[] array = new byte[count];
        int offset = 0;
        do
        {
          int read = this.stream.Read(array, offset, count);
          if (read != 0)
          {
            offset += read;
            count -= read;
          }
          else
            break;
        }
        while (count > 0);
        if (offset != array.Length)
        {
          byte[] dst = new byte[offset];
          System.Buffer.BlockCopy((System.Array) array, 0, (System.Array) dst, 0, offset);
          array = dst;
        }
        return array;
      }
    }
}
/// <summary>
/// Passes events to the hub, optionally to its loopback too, and wraps each subscription in a
/// filter on event type.
/// </summary>
public sealed class EventPublisher : IEventSink, IEventPublisher, IServiceEventSubscriber
{
    private readonly Obvilin.Service.IEventTransportHub hub;

    public EventPublisher(Obvilin.Service.IEventTransportHub hub)
    {
      // The parameter name reported comes from StringResolver.
      if (hub == null)
        throw new System.ArgumentNullException(StringResolver.GetString(2036310027));
      this.hub = hub;
    }

    public void Publish(Obvilin.Client.ServiceEvent serviceEvent, bool alsoLoopback = false)
    {
      this.hub.SendEvent(serviceEvent);
      if (!alsoLoopback)
        return;
      this.hub.SendEventToLoopback(serviceEvent);
    }

    public void PublishMany(Obvilin.Client.ServiceEvent[] serviceEvents, bool alsoLoopback = false)
    {
      this.hub.SendManyEvents(serviceEvents);
      if (!alsoLoopback)
        return;
      this.hub.SendManyEventsToLoopback(serviceEvents);
    }

    /// <summary>
    /// Each subscription gets its own ActionBlock, which by default handles one batch at a time;
    /// the hub returns the disposable that ends the subscription.
    /// </summary>
    public System.IDisposable Subscribe(
      System.Action<Obvilin.Client.ServiceEvent[]> handler,
      string eventType,
      params string[] additionalEventTypes)
    {
      EventPublisher.EventFilter filter = new EventPublisher.EventFilter();
      filter.handler = handler;
      filter.eventType = eventType;
      // additionalEventTypes is null only when a caller passes null explicitly; then the set holds
      // just eventType.
      filter.allowedEventTypes = new System.Collections.Generic.HashSet<string>(additionalEventTypes == null ? new string[1]
      {
        filter.eventType
      } : System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Concat<string>(new string[1]
      {
        filter.eventType
      }, additionalEventTypes)));
      System.Threading.Tasks.Dataflow.ActionBlock<Obvilin.Client.ServiceEvent[]> target = new System.Threading.Tasks.Dataflow.ActionBlock<Obvilin.Client.ServiceEvent[]>(new System.Action<Obvilin.Client.ServiceEvent[]>(filter.Dispatch));
      return this.hub.Subscribe(target);
    }

    private sealed class EventFilter
    {
      public System.Collections.Generic.HashSet<string> allowedEventTypes;
      public System.Action<Obvilin.Client.ServiceEvent[]> handler;
      public string eventType;

      public void Dispatch(Obvilin.Client.ServiceEvent[] serviceEvents)
      {
        // A null eventType turns filtering off, so every batch reaches the handler unchanged, even
        // if additional types were given.
        if (this.eventType == null)
        {
          this.handler(serviceEvents);
        }
        else
        {
          // Type names are matched with the HashSet's default comparer, which is exact and
          // case-sensitive; a batch with no matching events is dropped without calling the
          // handler.
          Obvilin.Client.ServiceEvent[] serviceEventArray = System.Linq.Enumerable.ToArray<Obvilin.Client.ServiceEvent>(System.Linq.Enumerable.Where<Obvilin.Client.ServiceEvent>(serviceEvents, d => this.allowedEventTypes.Contains(d.ServiceEventType)));
          if (!System.Linq.Enumerable.Any<Obvilin.Client.ServiceEvent>(serviceEventArray))
            return;
          this.handler(serviceEventArray);
        }
      }
    }
}
/// <summary>
/// A mutable box for one int that starts at 0; reads and writes have no synchronisation.
/// </summary>
internal sealed class ValueHolder
{
    private int value;

    public int GetValue()
    {
      return this.value;
    }

    public void SetValue(int value)
    {
      this.value = value;
    }
}
