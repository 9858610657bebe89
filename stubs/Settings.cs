// Stand-in for the suite's settings (Common.Config.*, Common.Interfaces.Config*, Common.Settings.Sound), its setup
// screens (Common.SettingsUi: a plain generic editor of a settings object's writable properties) and its resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Interfaces.Config.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Settings.Sound;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Setup
{
	public interface ISettings
	{
	}

	public interface ISetup
	{
		/// <summary>The editor, made anew for each showing.</summary>
		FrameworkElement View { get; }
	}
}

namespace Common.Interfaces.Config
{
	public interface ISettingsManager
	{
		/// <summary>The one instance of the settings type.</summary>
		T GetSetting<T>() where T : new();
	}
}

namespace Common.Interfaces.Config.Rem
{
	public interface ISignalSettings : ISettings
	{
		IList<SignalType> Signals { get; }
	}

	public interface ITargetOverlaySettings
	{
		bool ShowTargetForCurrentLevel { get; }
	}

	public class SignalSettings : ISignalSettings
	{
		public IList<SignalType> Signals { get; set; } = new List<SignalType>();
	}
}

namespace Common.Settings.Sound
{
	public enum RmsWeighting { Flat, A }
}

namespace Common.Config.TestSettings.Aud
{
	public class AudSettings
	{
	}
}

namespace Common.Config.TestSettings.Common
{
	public class ShownTestSettings : ISettings
	{
		public IList<TestId> TestsToShow { get; set; } = new List<TestId>();
	}
}

namespace Common.Config.TestSettings.Rem
{
	public class GeneralRemSettings
	{
		public Rect CompactWindowPosition { get; set; }
		public Rect TubeCalibrationWindowPosition { get; set; }
		public RmsWeighting RmsWeighting { get; set; }
		public int SmoothIndex { get; set; }
		public InterpolationMethod InterpolationMethod { get; set; }
	}

	public class MeasurementSettings
	{
		/// <summary>Seconds over which the LTAS is averaged.</summary>
		public double LtasWindow { get; set; } = 1;
		public int MaxFrequency { get; set; } = 8000;
	}

	public class RemSettings
	{
		public GeneralRemSettings GeneralRemSettings { get; } = new GeneralRemSettings();
		public MeasurementSettings MeasurementSettings { get; } = new MeasurementSettings();
		public LsmSettings LsmSettings { get; } = new LsmSettings();
		public ISignalSettings SignalReurSettings { get; } = new SignalSettings();
	}
}

namespace Common.Config.TestSettings.Rem.Lsm
{
	public class LsmSettings
	{
		public LiveSpeechMapSettings LiveSpeechMapSettings { get; } = new LiveSpeechMapSettings();
		public PercentileSettings PercentileSettings { get; } = new PercentileSettings();
		public ShownTestSettings ShownTestSettings { get; } = new ShownTestSettings();
		public ISignalSettings SignalLsmSettings { get; } = new SignalSettings();
	}

	public class LiveSpeechMapSettings : ISettings, ITargetOverlaySettings
	{
		public LsmCurveType DefaultCurveType { get; set; }
		public bool ShowFallCurve { get; set; }
		public bool ShowTargetForCurrentLevel { get; set; }
	}

	public class PercentileSettings : PropertyChangeHelper, ISettings
	{
		private IList<int> m_percentiles = new List<int>();
		private bool m_showLowestLevel;

		public IList<int> Percentiles
		{
			get => m_percentiles;
			set => SetProperty(value, ref m_percentiles);
		}

		public bool ShowLowestLevel
		{
			get => m_showLowestLevel;
			set => SetProperty(value, ref m_showLowestLevel);
		}
	}
}

namespace Common.Localization.Properties
{
	public static class SettingsResources
	{
		public static string General_Group => "General";
	}
}

namespace Common.SettingsUi
{
	/// <summary>Edits the writable properties of settings objects: one text box each, lists as "a, b, c".</summary>
	public class BaseSetupViewModel : ISetup
	{
		private readonly string m_title;
		private readonly object[] m_settings;

		public BaseSetupViewModel(string groupName, ISettings settings, TestId testId)
			: this($"{testId}: {groupName}", settings)
		{
		}

		internal BaseSetupViewModel(string title, params object[] settings)
		{
			m_title = title;
			m_settings = settings;
		}

		public FrameworkElement View
		{
			get
			{
				var panel = new StackPanel { Children = { new Label { Content = m_title, FontWeight = FontWeights.Bold } } };
				foreach (var settings in m_settings)
				{
					foreach (var property in settings.GetType().GetProperties().Where(p => p.CanWrite))
					{
						var box = new TextBox { Text = Format(property.GetValue(settings)), MinWidth = 120 };
						box.LostFocus += (sender, args) =>
						{
							try
							{
								property.SetValue(settings, Parse(property.PropertyType, box.Text));
							}
							catch (Exception e) when (e is FormatException || e is NotSupportedException || e.InnerException is FormatException)
							{
								box.Text = Format(property.GetValue(settings));
							}
						};
						panel.Children.Add(new DockPanel { Children = { new Label { Content = property.Name, MinWidth = 200 }, box } });
					}
				}
				return panel;
			}
		}

		private static string Format(object value) =>
			value is IEnumerable items && !(value is string)
				? string.Join(", ", items.Cast<object>())
				: Convert.ToString(value, CultureInfo.InvariantCulture);

		private static object Parse(Type type, string text)
		{
			if (!type.IsGenericType)
			{
				return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
			}
			var itemType = type.GetGenericArguments()[0];
			var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
			foreach (var item in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				list.Add(TypeDescriptor.GetConverter(itemType).ConvertFromInvariantString(item.Trim()));
			}
			return list;
		}
	}
}
