/// <summary>
/// The processor architecture the application runs on.
/// </summary>
public enum AppArchitecture
{
    X86,
    X64,
    Arm,
    Arm64,
}
