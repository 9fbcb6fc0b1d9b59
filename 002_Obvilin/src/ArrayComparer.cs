/// <summary>
/// Element-wise equality of two index arrays (ArrayElementRef); two nulls are equal.
/// </summary>
internal static class ArrayComparer
{
    public static bool AreEqual(int[] left, int[] right)
    {
        if (left == right) return true;
        if (left == null || right == null || left.Length != right.Length) return false;
        for (int i = 0; i < left.Length; i++)
            if (left[i] != right[i])
                return false;

        return true;
    }
}
