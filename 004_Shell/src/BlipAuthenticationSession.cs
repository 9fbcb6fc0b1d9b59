using System;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

internal sealed class BlipAuthenticationSession : AuthenticationAttempt
{
    private Action<BlipAuthenticateMessageToService>? _sendAuthenticateMessage;

    private Action<BlipAuthenticateRespondToChallengeMessageToService>? _sendRespondToChallengeMessage;

    private readonly string _profileId;
    private readonly string _installationId;

    private readonly ObservableValue3<AuthChallenge?> _identity = new ObservableValue3<AuthChallenge?>(null, null);

    private readonly ObservableValue3<AccessLevel?> _permission = new ObservableValue3<AccessLevel?>(default, null);

    private readonly IObservable<Guid> _authenticate = Observable.Never<Guid>();

    public BlipAuthenticationSession(string profileId, string installationId)
    {
        _profileId = profileId;
        _installationId = installationId;
    }

    public void Authenticate(Action<BlipAuthenticateMessageToService> send, Action<BlipAuthenticateRespondToChallengeMessageToService> respond)
    {
        CreateAuthenticateMessage(send, respond);
    }

    private void CreateAuthenticateMessage(Action<BlipAuthenticateMessageToService> send, Action<BlipAuthenticateRespondToChallengeMessageToService> respond)
    {
        _sendAuthenticateMessage = send;
        _sendRespondToChallengeMessage = respond;
        _sendAuthenticateMessage(new BlipAuthenticateMessageToService(_profileId, _installationId));
    }

    public void OnChallenge(BlipAuthenticationChallengeMessageFromService responseMessage)
    {
    }

    public void OnAuthenticationResponse(BlipAuthenticationResponseMessageFromService responseMessage)
    {
        _permission.Update(responseMessage.ActivePermission);

        if (responseMessage.Authenticated)
        {
            _identity.Update(IdentityState.GetInstance());
        }
    }

    public ObservableValue<AuthChallenge?> Permissions => _identity.eee();

    public ObservableValue<AccessLevel?> ActivePermission() => _permission.eee();

    public void Reauthenticate(Action<BlipAuthenticateMessageToService> send, Action<BlipAuthenticateRespondToChallengeMessageToService> respond)
    {
        _identity.Update(null);

        CreateAuthenticateMessage(send, respond);
    }

    public IObservable<Guid> SessionIds() => _authenticate;
}
