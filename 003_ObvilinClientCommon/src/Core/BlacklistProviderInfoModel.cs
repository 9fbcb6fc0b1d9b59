namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Names a blacklist provider: the identifier it is stored under and the name users see.
    /// </summary>
    public class BlacklistProviderInfoModel
    {
        public string IdentifierName { get; set; }
        public string FriendlyName { get; set; }
    }
}
