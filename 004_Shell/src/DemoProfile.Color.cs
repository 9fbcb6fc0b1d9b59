internal sealed partial class DemoProfile
{
    public HexColor? GetColor() => color;
}
