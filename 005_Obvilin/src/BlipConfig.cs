/// <summary>
/// The options a background job is built with (BackgroundJobBase).
/// </summary>
internal sealed class BlipConfig
{
}
