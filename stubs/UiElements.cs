// Stand-in for the suite's UI elements: the graph, curve and legend view models of its renderer
// (Common.SelviTixUiElements.*), which keep what the module gives them and give each curve a line of text;
// its icons (blank placeholders), its styled window and dialog window, and the tube calibration panel.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Data.Rem.Lsm;
using Common.Data.Rem.Percentile;
using Common.Data.Rem.TestData;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Modules.RemModule.ViewModels.RemCommon;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
	public interface IRemCurveViewModel : System.ComponentModel.INotifyPropertyChanged
	{
		BaseRemCurveData BaseRemCurveData { get; }
		Earside Earside { get; }
		ProbePoint[] Points { get; }
		Color Color { get; set; }

		/// <summary>The curve as the views show it: its ear and its level per band.</summary>
		string Text { get; }
	}

	public abstract class RemCurveViewModel : PropertyChangeHelper, IRemCurveViewModel
	{
		private Color m_color;

		protected RemCurveViewModel(BaseRemCurveData curveData, Earside earside, InterpolationMethod interpolationMethod, int smoothIndex)
		{
			BaseRemCurveData = curveData;
			Earside = earside;
			InterpolationMethod = interpolationMethod;
			SmoothIndex = smoothIndex;
			m_color = earside == Earside.Left ? Colors.Blue : Colors.Red;
			curveData.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(Text));
		}

		public BaseRemCurveData BaseRemCurveData { get; }
		public Earside Earside { get; }
		public InterpolationMethod InterpolationMethod { get; }
		public int SmoothIndex { get; }

		public Color Color
		{
			get => m_color;
			set => SetProperty(value, ref m_color);
		}

		public virtual ProbePoint[] Points => null;

		public abstract string Text { get; }

		protected static string Levels(IEnumerable<double> levels) =>
			levels == null ? "-" : string.Join(" ", levels.Select(level => level.ToString("0")));
	}

	public class LsmCurveViewModel : RemCurveViewModel
	{
		private LsmCurveType m_lsmCurveType;

		public LsmCurveViewModel(LsmCurveData curveData, LsmCurveType lsmCurveType, Earside earside, InterpolationMethod interpolationMethod, int smoothIndex)
			: base(curveData, earside, interpolationMethod, smoothIndex)
		{
			m_lsmCurveType = lsmCurveType;
		}

		public LsmCurveType LsmCurveType
		{
			get => m_lsmCurveType;
			set
			{
				m_lsmCurveType = value;
				OnPropertyChanged(nameof(Text));
			}
		}

		public bool IsBins { get; set; }
		public double LineThickness { get; set; } = 1;
		public IList<GainPoint> Redd { get; set; }

		/// <summary>The long-term average for the LTAS curve types, else the peaks.</summary>
		public override ProbePoint[] Points
		{
			get
			{
				var curveData = (LsmCurveData)BaseRemCurveData;
				return LsmCurveType == LsmCurveType.Lts || LsmCurveType == LsmCurveType.Average ? curveData.Ltas : curveData.Peaks;
			}
		}

		public override string Text => $"{Earside} {LsmCurveType}{(IsBins ? " bins" : "")}: {Levels(Points?.Select(p => p.Output))}";
	}

	public class BaseRemGraphViewModel
	{
		protected BaseRemGraphViewModel(Earside earside, IEnumerable<IRemCurveViewModel> curves)
		{
			Curves = new FilteredObservableCollection<IRemCurveViewModel>(curves, curve => curve.Earside == earside);
		}

		/// <summary>The ear's curves of the test.</summary>
		public IObservableCollection<IRemCurveViewModel> Curves { get; }
		public RemCurveType CurveTypeUnits { get; set; }
		public int MaxFrequency { get; set; }
		public double StartY { get; set; }
		public double RangeY { get; set; }
		public IList<GainPoint> Targets { get; set; }
		public double SpeechBananaOffset { get; set; }
	}

	public class RemGraphViewModel : BaseRemGraphViewModel
	{
		public RemGraphViewModel(Earside earside, IRemDataViewModel dataViewModel, IEarsideController earsideController, object overlays, RemSettings remSettings, AudSettings audSettings)
			: base(earside, new MergingObservableCollection<IRemCurveViewModel>(dataViewModel.VisibleRemCurves, dataViewModel.LiveRemCurves))
		{
		}
	}

	public class RemLegendViewModel
	{
		protected IRemCurveViewModel m_remCurveViewModel;

		public RemLegendViewModel(IRemCurveViewModel remCurveViewModel, GenericManualCommand<object> deleteCurveCommand, ColorPool colorPool)
		{
			m_remCurveViewModel = remCurveViewModel;
			DeleteCurveCommand = deleteCurveCommand;
			Brush = colorPool == null ? null : new SolidColorBrush(colorPool.Next());
		}

		public IRemCurveViewModel RemCurveViewModel => m_remCurveViewModel;
		public GenericManualCommand<object> DeleteCurveCommand { get; }
		public Brush Brush { get; }
	}
}

namespace Common.SelviTixUiElements.Module.ViewModels.Percentile
{
	using Common.SelviTixUiElements.Module.ViewModels.Rem;

	public interface IPercentileDataViewModel
	{
		IObservableCollection<PercentileCurveViewModel> PercentileCurves { get; }
	}

	public class PercentileCurveViewModel : RemCurveViewModel
	{
		private bool m_isShown = true;

		public PercentileCurveViewModel(PercentileCurveData curveData, Earside earside, InterpolationMethod interpolationMethod, int smoothIndex, PercentileCurveType percentileCurveType)
			: base(curveData, earside, interpolationMethod, smoothIndex)
		{
			PercentileCurveType = percentileCurveType;
		}

		public PercentileCurveData CurveData => (PercentileCurveData)BaseRemCurveData;
		public PercentileCurveData PercentileDataCurve => CurveData;
		public PercentileCurveType PercentileCurveType { get; set; }
		public bool ShowLowestPart { get; set; }
		public bool IsStabilizing { get; set; }

		public bool IsShown
		{
			get => m_isShown;
			set => SetProperty(value, ref m_isShown);
		}

		public override string Text =>
			$"{Earside}: " + string.Join("; ", CurveData.Percentiles.Select((p, row) => $"P{p} {Levels(CurveData.Points?[row])}"));

		/// <summary>From blue for the lowest percentiles to red for the highest.</summary>
		public Color GetColor(int percentile) => Color.FromRgb((byte)(percentile * 255 / 100), 64, (byte)(255 - percentile * 255 / 100));
	}

	public class PercentileGraphViewModel : BaseRemGraphViewModel
	{
		public PercentileGraphViewModel(Earside earside, IPercentileDataViewModel dataViewModel, RemSettings remSettings, LsmSettings lsmSettings, IEarsideController earsideController)
			: base(earside, dataViewModel.PercentileCurves)
		{
		}
	}
}

namespace Common.Icons
{
	/// <summary>Blank placeholder for the suite's LSM icon.</summary>
	public class LsmIcon : FrameworkElement
	{
	}

	/// <summary>Blank placeholder for the suite's controls icon.</summary>
	public class ControlsIcon : FrameworkElement
	{
	}
}

namespace Common.SelviTixStyle.Controls
{
	/// <summary>The suite's window with its style: a plain window here.</summary>
	public class StyledWindow : Window
	{
	}
}

namespace Common.SuiteTools.SuiteProps
{
	public static class Dialog
	{
		/// <summary>Shows the view model in a modal window at the position, and gives back where it was closed.</summary>
		public static bool? ShowDialogWindow(object viewModel, Window owner, Rect position, bool resizable, bool showInTaskbar, StructRef<Rect> newPosition)
		{
			var window = new Window
			{
				Owner = owner,
				Content = viewModel,
				DataContext = viewModel,
				SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize,
				ShowInTaskbar = showInTaskbar,
			};
			WindowsPositionHelper.RecallPosition(position, window);
			window.Closed += (sender, args) => newPosition.Value = WindowsPositionHelper.StorePosition(window);
			return window.ShowDialog();
		}
	}
}

namespace Common.SuiteTools.SuiteProps.Controls.Live
{
	/// <summary>Stand-in for the suite's probe tube calibration panel, which works the hardware's calibration.</summary>
	public class ProbeResponseCalibrationViewModel
	{
		public ProbeResponseCalibrationViewModel(IRemCore remCore, IRemCalibration remCalibration)
		{
			RemCore = remCore;
			RemCalibration = remCalibration;
		}

		public IRemCore RemCore { get; }
		public IRemCalibration RemCalibration { get; }

		public override string ToString() => "Probe tube calibration";
	}
}
