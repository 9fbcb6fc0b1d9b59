/// <summary>
/// Lists three blocking modes; zero, the enum default, is NoSpecialMode.
/// </summary>
internal enum BlockingSpecialMode
{
    NoSpecialMode = 0,
    ClearBlockingProvider = 1,
    LogBlockingProviderBlocks = 2,
}
