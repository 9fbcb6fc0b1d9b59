using System.ComponentModel;
using System.Reactive.Linq;
using ReactiveUI;

public sealed class ReactiveValue<T0> : INotifyPropertyChanged
{
	private readonly ValueSubject<T0> _subscription;

	public ReactiveValue(ObservableValue<T0> source, ScopeLifetime lifetime)
	{
		_subscription = new ValueSubject<T0>(source, lifetime);

		#region Subscribe with value

		ObservableExtras.SubscribeScoped<T0>(_subscription.ObserveOn(RxApp.MainThreadScheduler), OnValue, lifetime);

		#endregion
	}

	public void SetSource(ObservableValue<T0> source)
	{
		_subscription.tak(source);
	}

	public void SetValue(T0 value)
	{
		_subscription.tak(value);
	}

	public ObservableValue<T0> CurrentValue => _subscription.taj();

	#region Implement INotifyPropertyChanged

	public T0 Value { get; private set; }

	public event PropertyChangedEventHandler? PropertyChanged;

	[RaisesChange]
	protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	#endregion

	private void OnValue(T0 value, ScopeLifetime lifetime)
	{
		Value = value;

		RaisePropertyChanged(StringTable.Lookup(-274348573));
	}
}
