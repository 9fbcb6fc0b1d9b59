using System.Threading.Tasks;
using Obvilin.Service.Shared;

public sealed partial class BlipLogStream
{
    /// <summary>
    /// Hands each queued entry to the subscribers, in order, until the queue is completed.
    /// </summary>
    private async Task SyncOfSubjectLog()
    {
        await foreach (BlipForwardedLog item in _item.Reader.ReadAllAsync())
        {
            _blipForwardedLogSubject.OnNext(item);
        }
    }
}
