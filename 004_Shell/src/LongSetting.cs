/*
 * Holds a long-valued setting keyed by a metric key; SetValue updates a mutable metric value whose
 * current value readers get through Value.
 */
using Obvilin.Service.Shared;
public sealed class LongSetting : CommandHostBase, ISettingMarker, IBindable
{
    private readonly IMetricKey owner;
    private readonly MutableMetricValue<long> value;

    public LongSetting(IMetricKey owner, long value)
    {
        this.owner = owner;
        this.value = new MutableMetricValue<long>(value, null);
    }

    public override IMetricKey Owner => owner;

    public void SetValue(long value) => this.value.Update(value);

    public ICurrentValue<long> Value => value;
}
