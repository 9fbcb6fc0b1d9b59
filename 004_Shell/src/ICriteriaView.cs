/// <summary>
/// A view that holds subscriptions or work to release when it is taken down.
/// </summary>
public interface ICriteriaView
{
    void TearDown();
}
