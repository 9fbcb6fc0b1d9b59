using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

/// <summary>
/// Holds per-connection state for one client; identity, key and device name are fixed at
/// construction, while state, session key and the rest can change.
/// </summary>
internal sealed class ClientSession : IEntityReference<CertificateKeyProvider>
{
   private readonly ServiceBase2 _service;
   private readonly Guid _id;
   private readonly RSA _signingKey;
   private readonly string _deviceName;
   private CertificateKeyProvider _currentState;
   private Guid? _pairedId;
   private PriorityLevel _profile;
   private AccessPolicy _policy;
   private AccountOwnerRef _limits;
   private byte[] _sessionKey;

   public ClientSession(Guid id, RSA signingKey, string deviceName, ServiceBase2 service)
   {
      _service = service;
      _id = id;
      _signingKey = signingKey;
      _deviceName = deviceName;
      // The fields are assigned before this check, so a null device name still throws and the
      // half-built session is never returned.
      if (deviceName == null) { throw new Exception(StringTable.GetPropertyName(-1584538189)); }
   }
   public Guid GetId() => _id;
   public RSA SigningKey => _signingKey;
   public string DeviceName => _deviceName;
   public ClientRole GetRole() => ClientRole.Service;
   public CertificateKeyProvider GetCurrentState() => _currentState;
   public void SetCurrentState(CertificateKeyProvider a) => _currentState = a;
   /// <summary>
   /// Connecting hands off to the owning service's run loop; the session itself keeps no connection
   /// state.
   /// </summary>
   public async Task ConnectAsync()
   {
      await _service.RunAsync();
   }
   public Guid? GetLinkedId() => _pairedId;
   public override string ToString()
   {
      // Prints whether a current state is set rather than the state itself.
      return string.Format(StringTable.GetPropertyName(-1584538258), GetId(), DeviceName, GetCurrentState() != null, GetPairedId());
   }
   public Guid? GetPairedId() => _pairedId;
   public PriorityLevel GetProfile() => _profile;
   public AccessPolicy GetPolicy() => _policy;
   public AccountOwnerRef GetLimits() => _limits;
   public byte[] GetSessionKey() => _sessionKey;
   public void SetSessionKey(byte[] a) => _sessionKey = a;
}
