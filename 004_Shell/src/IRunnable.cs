/*
 * Contract for a component that exposes a single asynchronous run operation.
 */
using System.Threading.Tasks;

internal interface IRunnable
{
    Task RunAsync();
}
