using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Shell
{
	public sealed class CountryFlagControl : UserControl, IComponentConnector
	{
		public static readonly DependencyProperty CountryCodeProperty = DependencyProperty.Register(StringTable.Lookup(-274347172), typeof(string), typeof(CountryFlagControl), new UIPropertyMetadata(null, OnCountryCodeChanged));

		public static readonly DependencyProperty CountryCodeSourceProperty = DependencyProperty.Register(StringTable.Lookup(-274415923), typeof(object), typeof(CountryFlagControl), new UIPropertyMetadata(null, OnCountryCodeSourceChanged));

		public static readonly DependencyProperty CountryNameProperty = DependencyProperty.Register(StringTable.Lookup(-274417389), typeof(string), typeof(CountryFlagControl), new UIPropertyMetadata(null));

		public static readonly DependencyProperty CountryFlagProperty = DependencyProperty.Register(StringTable.Lookup(-274417407), typeof(ImageSource), typeof(CountryFlagControl), new UIPropertyMetadata(null));

		public static readonly DependencyProperty OnlyShowFlagProperty = DependencyProperty.Register(StringTable.Lookup(-274417353), typeof(bool), typeof(CountryFlagControl), new UIPropertyMetadata(false, OnlyShowFlagChanged));

		private string _text;

		private IconSize _iconSize;

		private (string CountryCode, IconSize Size)? _flagCache;

		internal CountryFlagControl rootElement;

		internal Image flagImage;

		internal TextBlock nameLabel;

		internal TextBlock fallbackLabel;

		private bool _contentLoaded;

		public CountryFlagControl()
		{
			InitializeComponent();
			UpdateView();
		}

		private static void OnCountryCodeChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
		{
			((CountryFlagControl)a).UpdateView();
		}

		private static void OnCountryCodeSourceChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
		{
			CountryFlagControl control = a as CountryFlagControl;
			if (control != null)
			{
				string text = b.NewValue as string;
				if (text != control.CountryCode)
				{
					control.CountryCode = text;
				}
			}
		}

		public string CountryName
		{
			get
			{
				return (string)GetValue(CountryNameProperty);
			}
			set
			{
				SetValue(CountryNameProperty, value);
			}
		}

		public ImageSource CountryFlag
		{
			get
			{
				return (ImageSource)GetValue(CountryFlagProperty);
			}
			set
			{
				SetValue(CountryFlagProperty, value);
			}
		}

		public string FallbackText
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				UpdateView();
			}
		}

		public IconSize GetContext()
		{
			return _iconSize;
		}

		public void SetContext(IconSize size)
		{
			_iconSize = size;
		}

		private void UpdateView()
		{
			string countryCode = CountryCode;
			fallbackLabel.Visibility = Visibility.Collapsed;
			nameLabel.Visibility = (OnlyShowFlag ? Visibility.Collapsed : Visibility.Visible);
			flagImage.Visibility = Visibility.Visible;
			if (countryCode == null)
			{
				_flagCache = null;
				if (!string.IsNullOrWhiteSpace(FallbackText))
				{
					fallbackLabel.Text = FallbackText;
					fallbackLabel.Visibility = Visibility.Visible;
					nameLabel.Visibility = Visibility.Collapsed;
					flagImage.Visibility = Visibility.Collapsed;
					base.Visibility = Visibility.Visible;
				}
				else
				{
					base.Visibility = Visibility.Collapsed;
				}
				ToolTipService.SetToolTip(flagImage, null);
				return;
			}
			IconSize iconSize = GetContext();
			base.Visibility = Visibility.Visible;
			fallbackLabel.Visibility = Visibility.Collapsed;
			if (_flagCache.HasValue)
			{
				(string CountryCode, IconSize Size) cached = _flagCache.GetValueOrDefault();
				if (cached.CountryCode == countryCode && cached.Size == iconSize)
				{
					return;
				}
			}
			_flagCache = (countryCode, iconSize);
			CountryLookup.LookupResult country = CountryLookup.FindCountry(countryCode);
			if (country.IsUnknown())
			{
				CountryFlag = FlagImages.GetFlag(StringTable.Lookup(-274417372), iconSize);
			}
			else
			{
				CountryFlag = FlagImages.GetFlag(countryCode, iconSize);
			}
			CountryName = ((countryCode == StringTable.Lookup(-274379132)) ? StringTable.Lookup(-274356385) : country.GetName());
			if (OnlyShowFlag)
			{
				ToolTipService.SetToolTip(flagImage, CountryName);
			}
			else
			{
				ToolTipService.SetToolTip(flagImage, null);
			}
		}

		private static void OnlyShowFlagChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
		{
			((CountryFlagControl)a).UpdateView();
		}

		public bool OnlyShowFlag
		{
			get
			{
				return (bool)GetValue(OnlyShowFlagProperty);
			}
			set
			{
				SetValue(OnlyShowFlagProperty, value);
			}
		}

		public string CountryCode
		{
			get
			{
				return (string)GetValue(CountryCodeProperty);
			}
			set
			{
				SetValue(CountryCodeProperty, value);
			}
		}

		[GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.Lookup(-274417323), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
		[DebuggerNonUserCode]
		internal Delegate CreateHandler(Type delegateType, string targetMethod)
		{
			return Delegate.CreateDelegate(delegateType, this, targetMethod);
		}

		[GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				rootElement = (CountryFlagControl)target;
				break;
			case 2:
				flagImage = (Image)target;
				break;
			case 3:
				nameLabel = (TextBlock)target;
				break;
			case 4:
				fallbackLabel = (TextBlock)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
