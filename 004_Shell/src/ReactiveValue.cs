using System.ComponentModel;
using System.Reactive.Linq;
using ReactiveUI;
using Obvilin.Service.Shared;

public sealed class ReactiveValue<T0> : INotifyPropertyChanged
{
	private readonly SerialCurrentValue<T0> _subscription;

	public ReactiveValue(ICurrentValue<T0> source, Lifetime lifetime)
	{
		_subscription = new SerialCurrentValue<T0>(source, lifetime);

		#region Subscribe with value

		Obvilin.Service.Shared.ObservableExtensions.SubscribeWithLifetime<T0>(_subscription.ObserveOn(RxApp.MainThreadScheduler), OnValue, lifetime);

		#endregion
	}

	public void SetSource(ICurrentValue<T0> source)
	{
		_subscription.Succeed(source);
	}

	public void SetValue(T0 value)
	{
		_subscription.Succeed(value);
	}

	public ICurrentValue<T0> CurrentValue => _subscription.CurrentValue;

	#region Implement INotifyPropertyChanged

	public T0 Value { get; private set; }

	public event PropertyChangedEventHandler? PropertyChanged;

	[RaisesChange]
	protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	#endregion

	private void OnValue(T0 value, Lifetime lifetime)
	{
		Value = value;

		RaisePropertyChanged(StringTable.Lookup(-274348573));
	}
}
