/*
 * Contract for a component that refreshes itself from a shape of type T.
 */
namespace Obvilin.Console.Windows.Controls
{
    internal interface IShapeComponentUpdater<T>
    {
        void Update(T shape);
    }
}
