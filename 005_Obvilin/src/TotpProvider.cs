using System.Collections.Generic;
using System.Collections.Immutable;
using OtpNet;

internal sealed class TotpProvider : ProviderBase, IAuthorizer, IProvider<AppContext>
{
   private AppContext _context;
   /// <summary>
   /// Secrets are held as raw bytes decoded from Base32, keyed by user name.
   /// </summary>
   private Dictionary<string, byte[]> _secrets = new Dictionary<string, byte[]>
   {
      [StringTable.GetPropertyName(-1584535529)] = Base32Encoding.ToBytes(StringTable.GetPropertyName(-1584534550))
   };
   /// <summary>
   /// Time steps already accepted per user, so a code cannot be used twice within its step.
   /// </summary>
   private Dictionary<string, ImmutableHashSet<long>> _usedSteps = new Dictionary<string, ImmutableHashSet<long>>();
   private object _lock = new object();

   public void SetContext(AppContext a)
   {
      _context = a;
   }
   internal bool MarkUsed(string user, long step)
   {
      // Sets are immutable and replaced under the lock, so verifiers holding an older set never
      // see it change. False when the step was already marked, by this or another verifier.
      lock (_lock)
      {
         if (_usedSteps.TryGetValue(user, out ImmutableHashSet<long> used))
         {
            _usedSteps[user] = used.Add(step);
            return !used.Contains(step);
         }
         _usedSteps[user] = ImmutableHashSet<long>.Empty.Add(step);
         return true;
      }
   }
   public AuthenticatorBase CreateProvider(string type, string user, CredentialRequest request)
   {
      // Returns null for unknown types or users without a secret, so callers must handle no
      // authenticator.
      if (type == StringTable.GetPropertyName(-1584535550) && _secrets.TryGetValue(user, out byte[] secret))
      {
         ImmutableHashSet<long> used;
         lock (_lock)
         {
            // Registers an empty set on first use; the verifier gets a snapshot, and later marks
            // come only through MarkUsed.
            if (!_usedSteps.TryGetValue(user, out used))
            {
               used = ImmutableHashSet<long>.Empty;
               _usedSteps[user] = used;
            }
         }
         return new TotpVerifier(_context, secret, this, used, user);
      }
      return null;
   }
   public string GetProviderName() => StringTable.GetPropertyName(-1584535550);
}
