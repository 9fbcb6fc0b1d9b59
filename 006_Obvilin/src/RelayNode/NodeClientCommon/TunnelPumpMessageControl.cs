/*
 * Holds a one-way flag: after Stop is called, ShouldStop stays true.
 */
namespace Obvilin.RelayNode.NodeClientCommon
{
    public class TunnelPumpMessageControl
    {
        public bool ShouldStop { get; private set; }

        public void Stop()
        {
            ShouldStop = true;
        }
    }
}
