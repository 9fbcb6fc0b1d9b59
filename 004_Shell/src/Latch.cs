/// <summary>
/// One-way flag: once marked, it never resets. The bool is not synchronized across threads.
/// </summary>
public sealed class Latch {
    private bool isSet;

    public bool IsSet() {
        return isSet;
    }

    private void SetValue(bool value) {
        isSet = value;
    }

    public void Mark() {
        SetValue(true);
    }
}
