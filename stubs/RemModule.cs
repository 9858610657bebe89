// Stand-in for the suite's REM module (Modules.RemModule.ViewModels.*), whose view model and test bases the LSM module
// builds on: the module view model with its shell frame (built in code), the test view model bases in the order of
// calls that their overrides rely on, the signals, side panels and setup, and the borrowed REM tests (plain tests).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Data.Rem.Session;
using Common.Data.Rem.TestData;
using Common.Interfaces.Config.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SettingsUi;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.ViewModels.RemCommon;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels
{
	public abstract class BaseRemViewModel : BaseModuleViewModel
	{
		private readonly SimulatedRemCore m_remCore = new SimulatedRemCore();
		private ITestViewModel m_selectedTest;
		private RemSignalsViewModel m_remSignalsViewModel;
		private FittingSidePanelViewModel m_fittingSidePanelViewModel;
		private OverlaySidePanelViewModel m_overlaySidePanelViewModel;
		private ISetup[] m_shownSetups;

		protected BaseRemViewModel(Module module)
			: base(module)
		{
			RemSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>();
		}

		public RemSettings RemSettings { get; }
		public GeneralRemSettings GeneralRemSettings => RemSettings.GeneralRemSettings;
		public ShownTestSettings ShownTestSettings { get; set; }
		public abstract ISignalSettings SignalSettings { get; }
		public ObservableCollection<ITestViewModel> Tests { get; } = new ObservableCollection<ITestViewModel>();

		/// <summary>Setting it deactivates the old test and activates the new one.</summary>
		public ITestViewModel SelectedTest
		{
			get => m_selectedTest;
			set
			{
				if (value == m_selectedTest)
				{
					return;
				}
				m_selectedTest?.Deactivate(false);
				m_selectedTest = value;
				m_selectedTest?.Activate();
				OnPropertyChanged();
			}
		}

		public IRemCore RemCore => m_remCore;
		public IRemCalibration RemCalibration => m_remCore;
		internal SimulatedRemCore Core => m_remCore;
		public IPlaylistManager PlaylistManager { get; } = new PlaylistStore();

		/// <summary>The fitting software's targets: none is connected to the stand-in.</summary>
		public ITargetCalculatorManager TargetCalculatorManager { get; }

		public ITargetCalculator GetTargetCalculator(int earsideIndex) => TargetCalculatorManager?.GetTargetCalculator(earsideIndex);

		public RemSession LeftSession => GetSession(Earside.Left);
		public RemSession RightSession => GetSession(Earside.Right);

		internal RemSession GetSession(Earside earside) =>
			m_moduleController.Sessions.FirstOrDefault(session => session.ModuleId == ModuleId.Rem && session.Earside == earside);

		public RemSignalsViewModel RemSignalsViewModel => m_remSignalsViewModel ??= CreateSignalsViewModel();
		public FittingSidePanelViewModel FittingSidePanelViewModel => m_fittingSidePanelViewModel ??= CreateFittingSidePanelViewModel();
		public OverlaySidePanelViewModel OverlaySidePanelViewModel => m_overlaySidePanelViewModel ??= CreateOverlaySidePanelViewModel();

		protected abstract RemSignalsViewModel CreateSignalsViewModel();
		protected abstract FittingSidePanelViewModel CreateFittingSidePanelViewModel();
		protected abstract OverlaySidePanelViewModel CreateOverlaySidePanelViewModel();
		protected abstract void OpenOnTopWindow();
		protected abstract ISetup GenerateGeneralSetup();

		public bool IsShowingSetup => m_shownSetups != null;

		protected void ShowSetup(ISettings settings) => ShowSetups(new BaseSetupViewModel(settings.GetType().Name, settings));

		/// <summary>Shows the setups in place of the test; none closes the setup.</summary>
		private void ShowSetups(params ISetup[] setups)
		{
			m_shownSetups = setups.Length == 0 ? null : setups.Where(setup => setup != null).ToArray();
			OnPropertyChanged(nameof(IsShowingSetup));
		}

		/// <summary>The suite's microphone calibration window.</summary>
		public void ShowMicCalibration() => new Window { Title = "Microphone calibration", Width = 400, Height = 300 }.Show();

		/// <summary>Makes the shell frame, which is the module's view.</summary>
		protected virtual void Construct() => View = new Frame(this);

		public override void Activate()
		{
			if (View == null)
			{
				Construct();
			}
			SelectedTest?.Activate();
		}

		public override void Deactivate() => SelectedTest?.Deactivate(false);

		/// <summary>The shell frame: the test list and its commands, the selected test's view or the setup, its side panels.</summary>
		private sealed class Frame : DockPanel
		{
			private readonly BaseRemViewModel m_viewModel;
			private readonly ComboBox m_signals = new ComboBox();
			private readonly ContentControl m_content = new ContentControl();
			private readonly StackPanel m_sidePanels = new StackPanel { Width = 320 };
			private ObservableCollection<ISidePanel> m_shownSidePanels;

			public Frame(BaseRemViewModel viewModel)
			{
				m_viewModel = viewModel;
				var tests = new ComboBox { ItemsSource = viewModel.Tests, DisplayMemberPath = nameof(ITestViewModel.TestId) };
				tests.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedTest)) { Source = viewModel });
				m_signals.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(RemSignalsViewModel.SignalType)) { Source = viewModel.RemSignalsViewModel });
				var bar = new WrapPanel
				{
					Children =
					{
						tests,
						m_signals,
						Button("Start", () => viewModel.SelectedTest?.Start(Earside.Both)),
						Button("Stop", () => viewModel.SelectedTest?.Stop(true)),
						Button("Clear", () => viewModel.SelectedTest?.ClearData()),
						Button("Compact", viewModel.OpenOnTopWindow),
						Button("Setup", () => viewModel.ShowSetups(viewModel.GenerateGeneralSetup(), viewModel.SelectedTest?.Setup)),
						Button("Signal setup", () => viewModel.RemSignalsViewModel.SetupCommand.Execute(null)),
					},
				};
				var sidePanels = new ScrollViewer { Content = m_sidePanels };
				SetDock(bar, Dock.Top);
				SetDock(sidePanels, Dock.Right);
				Children.Add(bar);
				Children.Add(sidePanels);
				Children.Add(m_content);
				viewModel.PropertyChanged += (sender, args) =>
				{
					if (args.PropertyName == nameof(SelectedTest) || args.PropertyName == nameof(IsShowingSetup))
					{
						Update();
					}
				};
				Update();
			}

			private static Button Button(string text, Action action)
			{
				var button = new Button { Content = text, Margin = new Thickness(2) };
				button.Click += (sender, args) => action();
				return button;
			}

			private void Update()
			{
				var test = m_viewModel.SelectedTest;
				m_signals.ItemsSource = m_viewModel.RemSignalsViewModel.Signals;
				if (m_shownSidePanels != null)
				{
					m_shownSidePanels.CollectionChanged -= OnSidePanelsChanged;
				}
				m_shownSidePanels = test?.SidePanels;
				if (m_shownSidePanels != null)
				{
					m_shownSidePanels.CollectionChanged += OnSidePanelsChanged;
				}
				OnSidePanelsChanged(null, null);

				if (m_viewModel.IsShowingSetup)
				{
					var setup = new StackPanel();
					Array.ForEach(m_viewModel.m_shownSetups, shown => setup.Children.Add(shown.View));
					setup.Children.Add(Button("Close", () => m_viewModel.ShowSetups()));
					m_content.Content = new ScrollViewer { Content = setup };
				}
				else
				{
					m_content.Content = test?.View;
				}
			}

			private void OnSidePanelsChanged(object sender, NotifyCollectionChangedEventArgs args)
			{
				foreach (Expander expander in m_sidePanels.Children)
				{
					expander.Header = null;
					expander.Content = null;
				}
				m_sidePanels.Children.Clear();
				foreach (var panel in m_shownSidePanels ?? Enumerable.Empty<ISidePanel>())
				{
					m_sidePanels.Children.Add(new Expander { Header = panel.Icon, Content = panel.Content, IsExpanded = panel.IsExpanded });
				}
			}
		}

		private sealed class PlaylistStore : IPlaylistManager
		{
			/// <summary>The suite's playlists of audio files: there are no audio files here.</summary>
			public IList<IPlaylist> Playlists { get; } = new List<IPlaylist>();
		}
	}
}

namespace Modules.RemModule.ViewModels.RemCommon
{
	public interface IRemDataViewModel
	{
		IObservableCollection<IRemCurveViewModel> VisibleRemCurves { get; }
		ObservableCollection<IRemCurveViewModel> LiveRemCurves { get; }
	}

	/// <summary>The test whose level the fitting panel sets.</summary>
	public interface ITargetLevelControl
	{
		double Level { get; set; }
		double MinLevel { get; }
		double MaxLevel { get; }
		bool IsLevelEnabled { get; }
	}

	public interface IRemLegendViewModel
	{
		BaseRemTestViewModel RemTestViewModel { get; }
	}

	public class RemTestSettings
	{
		public RemCurveType CurveType { get; set; }
		public object ThresholdOverlaySettings { get; set; }
		public ITargetOverlaySettings TargetOverlaySettings { get; set; }
		public object SpeechOGramOverlaySettings { get; set; }
		public object HLOverlaySettings { get; set; }
		public object MpoOverlaySettings { get; set; }
	}

	public class SpeechBananaTransform
	{
		public double Offset { get; set; }
	}

	/// <summary>Hands out the colours of saved curves' legends in turn.</summary>
	public class ColorPool
	{
		private static readonly Color[] Palette = { Colors.Green, Colors.Orange, Colors.Purple, Colors.Brown, Colors.Teal, Colors.Olive };
		private int m_next;

		public Color Next() => Palette[m_next++ % Palette.Length];

		public void Reset() => m_next = 0;
	}

	public class MediaPlayerViewModel : PropertyChangeHelper
	{
		private readonly IPlaylistManager m_playlistManager;
		private IPlaylist m_playlist;

		public MediaPlayerViewModel(IPlaylistManager playlistManager)
		{
			m_playlistManager = playlistManager;
		}

		public IMediaPlayer MediaPlayer { get; set; }

		public IPlaylist Playlist
		{
			get => m_playlist;
			private set => SetProperty(value, ref m_playlist);
		}

		/// <summary>Takes the player's playlist, such as a disc's tracks.</summary>
		public void Activate()
		{
			if (MediaPlayer != null)
			{
				Playlist = MediaPlayer.Playlist;
			}
		}

		public void SelectPlaylist() => Playlist = m_playlistManager?.Playlists.FirstOrDefault();
	}

	public class RemSignalsViewModel : PropertyChangeHelper
	{
		private readonly ISignalSettings m_signalSettings;
		private SignalType m_signalType;
		private bool m_isPlaying;

		public RemSignalsViewModel(IModuleController moduleController, ISignalSettings signalSettings, IPlaylistManager playlistManager, ICommand setupCommand)
		{
			m_signalSettings = signalSettings;
			m_signalType = signalSettings.Signals.FirstOrDefault();
			SetupCommand = setupCommand;
			FilePlayerViewModel = new MediaPlayerViewModel(playlistManager);
			CdPlayerViewModel = new MediaPlayerViewModel(null);
			FilePlayerViewModel.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(FilePlaylist));
		}

		public IList<SignalType> Signals => m_signalSettings.Signals;
		public ICommand SetupCommand { get; }
		public MediaPlayerViewModel FilePlayerViewModel { get; }
		public MediaPlayerViewModel CdPlayerViewModel { get; }
		public IPlaylist FilePlaylist => FilePlayerViewModel.Playlist;

		public SignalType SignalType
		{
			get => m_signalType;
			set => SetProperty(value, ref m_signalType);
		}

		public bool IsPlaying
		{
			get => m_isPlaying;
			set => SetProperty(value, ref m_isPlaying);
		}
	}

	/// <summary>The fitting panel: the level of the test's signal and targets.</summary>
	public class FittingSidePanelViewModel : BaseSidePanel
	{
		public FittingSidePanelViewModel(BaseRemViewModel remViewModel, ITargetCalculatorManager targetCalculatorManager, ITargetLevelControl targetLevelControl)
			: base(null, LevelSlider(targetLevelControl))
		{
		}

		private static FrameworkElement LevelSlider(ITargetLevelControl targetLevelControl)
		{
			var slider = new Slider { Minimum = targetLevelControl.MinLevel, Maximum = targetLevelControl.MaxLevel, ToolTip = "Level (dB SPL)" };
			slider.SetBinding(RangeBase.ValueProperty, new Binding(nameof(ITargetLevelControl.Level)) { Source = targetLevelControl });
			slider.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(ITargetLevelControl.IsLevelEnabled)) { Source = targetLevelControl });
			return slider;
		}
	}

	/// <summary>The overlay panel: HL mode of the test.</summary>
	public class OverlaySidePanelViewModel : BaseSidePanel
	{
		public OverlaySidePanelViewModel(BaseRemTargetTestViewModel testViewModel, FittingSidePanelViewModel fittingSidePanelViewModel)
			: base(null, HlModeBox(testViewModel))
		{
		}

		public bool IsTargetListAvailable { get; set; }

		private static FrameworkElement HlModeBox(BaseRemTargetTestViewModel testViewModel)
		{
			var box = new CheckBox { Content = "HL mode" };
			box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(BaseRemTargetTestViewModel.IsHlMode)) { Source = testViewModel });
			return box;
		}
	}

	public class RemGeneralSetupViewModel : BaseSetupViewModel
	{
		public RemGeneralSetupViewModel(ShownTestSettings shownTestSettings, BaseRemViewModel remViewModel, BaseRemViewModel testsViewModel, IEnumerable<ISettings> settings, string name)
			: base(name, new object[] { shownTestSettings }.Concat(settings).ToArray())
		{
		}
	}

	public abstract class BaseRemTestViewModel : PropertyChangeHelper, ITestViewModel, IRemDataViewModel
	{
		protected readonly BaseRemViewModel m_remViewModel;
		protected readonly IModuleController m_moduleController;
		protected readonly BaseRemGraphViewModel[] m_remGraphViewModel = new BaseRemGraphViewModel[2];
		protected readonly MergingObservableCollection<IRemCurveViewModel> m_visibleRemCurves = new MergingObservableCollection<IRemCurveViewModel>(new IEnumerable<IRemCurveViewModel>[2]);
		protected readonly ObservableCollection<ISidePanel> m_sidePanels = new ObservableCollection<ISidePanel>();
		protected readonly ColorPool m_colorPool = new ColorPool();
		protected RemTestSettings m_testSettings = new RemTestSettings();
		protected bool m_isRunning;
		protected bool m_autoStop;
		protected double m_level = 65;
		private readonly IObservableCollection<RemLegendViewModel>[] m_legendViewModels = new IObservableCollection<RemLegendViewModel>[2];
		private SignalType m_signalType;
		private FrameworkElement m_view;

		protected BaseRemTestViewModel(BaseRemViewModel remViewModel, TestId testId)
		{
			m_remViewModel = remViewModel;
			m_moduleController = remViewModel.ModuleController;
			TestId = testId;
			DeleteCurveCommand = new GenericManualCommand<object>(curve => DeleteCurve((IRemCurveViewModel)curve), curve => !m_isRunning);
		}

		public TestId TestId { get; set; }
		public bool IsActive { get; private set; }
		public bool IsRunning => m_isRunning;
		public RemSettings RemSettings => m_remViewModel.RemSettings;
		public GeneralRemSettings GeneralRemSettings => RemSettings.GeneralRemSettings;
		public MeasurementSettings MeasurementSettings => RemSettings.MeasurementSettings;
		public InterpolationMethod InterpolationMethod => GeneralRemSettings.InterpolationMethod;
		public IRemCore RemCore => m_remViewModel.RemCore;
		public ILevelRegulator2 LevelRegulator => m_remViewModel.Core;
		public IEarsideController EarsideController => m_remViewModel.Core;
		public ITestSignal TestSignal => RemCore.TestSignal;
		public virtual RemSignalsViewModel RemSignalsViewModel => m_remViewModel.RemSignalsViewModel;
		public RemSignalsViewModel SignalsViewModel => RemSignalsViewModel;
		public GenericManualCommand<object> DeleteCurveCommand { get; }
		public virtual ICommand ToggleCurveTypeCommand => null;
		public virtual RemCurveType CurveType => m_testSettings.CurveType;
		public ObservableCollection<ISidePanel> SidePanels => m_sidePanels;
		public ISidePanel ActiveSidePanel { get; set; }
		public ObservableCollection<IRemCurveViewModel> LiveRemCurves { get; } = new ObservableCollection<IRemCurveViewModel>();
		public IObservableCollection<IRemCurveViewModel> VisibleRemCurves => m_visibleRemCurves;
		public MergingObservableCollection<IRemCurveViewModel> MergingVisibleRemCurves => m_visibleRemCurves;
		public BaseRemGraphViewModel RemLeftGraphViewModel => m_remGraphViewModel[0];
		public BaseRemGraphViewModel RemRightGraphViewModel => m_remGraphViewModel[1];
		public virtual IObservableCollection<RemLegendViewModel> RemLeftGraphLegendViewModels => m_legendViewModels[0];
		public virtual IObservableCollection<RemLegendViewModel> RemRightGraphLegendViewModels => m_legendViewModels[1];
		public FrameworkElement View => m_view ??= GenerateView();
		public ISetup Setup => GenerateSetup();

		/// <summary>Frames measured since the start or the last reset.</summary>
		public int Progress => m_remViewModel.Core.Frames;

		public double MinLevel => 40;
		public double MaxLevel => 90;

		public double Level
		{
			get => m_level;
			set
			{
				m_level = value;
				TestSignal.Level = value;
				OnPropertyChanged();
			}
		}

		public virtual SignalType SignalType
		{
			get => m_signalType;
			set
			{
				m_signalType = value;
				TestSignal.SignalType = value;
				OnPropertyChanged();
			}
		}

		public bool IsSignalCalibrationBypassed { get; set; }
		public virtual bool CanBypassSignalCalibration => false;

		/// <summary>The generated signals are calibrated by the hardware.</summary>
		protected virtual bool IsSignalCalibrated => SignalType <= SignalType.RubSsn;

		protected virtual bool IsAutoStop => m_autoStop;

		/// <summary>Makes each ear's graph and visible curves, then the legends and side panels.</summary>
		public virtual void Activate(bool loadDefaults = true)
		{
			for (var i = 0; i < 2; i++)
			{
				m_remGraphViewModel[i] = CreateRemGraphViewModel(i.ToEarside());
			}
			UpdateAllCurves();
			CreateLegendViewModels();
			CreateSidePanels();
			TestSignal.Level = m_level;
			if (loadDefaults)
			{
				SignalType = SignalsViewModel.SignalType;
			}
			SignalsViewModel.PropertyChanged += OnSignalsViewModelPropertyChanged;
			IsActive = true;
			OnPropertyChanged(string.Empty);
		}

		public virtual void Deactivate(bool resetTest)
		{
			SignalsViewModel.PropertyChanged -= OnSignalsViewModelPropertyChanged;
			IsActive = false;
			if (resetTest)
			{
				Reset();
			}
		}

		private void OnSignalsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(RemSignalsViewModel.SignalType))
			{
				SignalType = SignalsViewModel.SignalType;
			}
		}

		public virtual bool Start(Earside earside, bool autoStop = false)
		{
			if (m_isRunning)
			{
				return false;
			}
			m_autoStop = autoStop;
			m_remViewModel.Core.Earside = earside;
			OnCreateCurveData();
			m_isRunning = true;
			RemCore.OnStableData += StopWhenStable;
			m_remViewModel.Core.Start();
			OnStarted(autoStop);
			OnUpdateLiveCurves();
			return true;
		}

		/// <summary>Stops the core, saves each measured ear when asked to, then <see cref="OnStopped"/>.</summary>
		public virtual void Stop(bool saveData = false)
		{
			if (!m_isRunning)
			{
				return;
			}
			m_isRunning = false;
			RemCore.OnStableData -= StopWhenStable;
			m_remViewModel.Core.Stop();
			for (var i = 0; i < 2; i++)
			{
				var earside = i.ToEarside();
				if (saveData && IsEarsideEnabled(earside) && CanSave(earside))
				{
					Save(earside, m_remViewModel.Core.GetStableData(earside));
				}
			}
			OnStopped(saveData);
		}

		private void StopWhenStable(Earside earside, ProbePoint[] points)
		{
			if (IsAutoStop)
			{
				Stop(true);
			}
		}

		public virtual void Reset(bool softReset = false)
		{
			if (!softReset)
			{
				RemCore.Reset();
				UpdateProgress();
			}
		}

		/// <summary>Empties both ears' data sets of this test.</summary>
		public virtual void ClearData()
		{
			foreach (var dataSet in m_remViewModel.LeftSession.Concat(m_remViewModel.RightSession).Where(set => set.TestId == TestId))
			{
				((System.Collections.IList)dataSet).Clear();
			}
			m_colorPool.Reset();
		}

		protected virtual void OnCreateCurveData()
		{
		}

		protected virtual void OnStarted(bool autoStop)
		{
			UpdateCommands();
			OnPropertyChanged(nameof(IsRunning));
		}

		protected virtual void OnStopped(bool saveData)
		{
			LiveRemCurves.Clear();
			UpdateCommands();
			OnPropertyChanged(nameof(IsRunning));
		}

		protected virtual void OnUpdateLiveCurves()
		{
		}

		protected virtual bool CanSave(Earside earside) => false;

		protected virtual bool Save(Earside earside, ProbePoint[] points) => false;

		protected virtual void UpdateCommands() => DeleteCurveCommand.Update();

		protected virtual BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside) =>
			new RemGraphViewModel(earside, this, EarsideController, null, RemSettings, m_moduleController.SettingsManager.GetSetting<AudSettings>());

		/// <summary>None: the test shows no saved curves.</summary>
		protected virtual IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside) => null;

		/// <summary>Per ear, a legend with the next colour for each visible curve.</summary>
		protected virtual void CreateLegendViewModels()
		{
			for (var i = 0; i < 2; i++)
			{
				var earside = i.ToEarside();
				m_legendViewModels[i] = new ConverterObservableCollection<IRemCurveViewModel, RemLegendViewModel>(
					new FilteredObservableCollection<IRemCurveViewModel>(VisibleRemCurves, curve => curve.Earside == earside),
					curve => new RemLegendViewModel(curve, DeleteCurveCommand, m_colorPool));
			}
		}

		protected virtual void CreateSidePanels()
		{
		}

		/// <summary>No view of its own: the stand-in REM tests are measured but not shown.</summary>
		protected virtual FrameworkElement GenerateView() => null;

		/// <summary>No setup of its own.</summary>
		protected virtual ISetup GenerateSetup() => null;

		protected virtual void DeleteCurve(IRemCurveViewModel remCurveViewModel)
		{
		}

		protected bool CanDeleteCurve(IRemCurveViewModel remCurveViewModel) => !m_isRunning;

		/// <summary>Removes the curve's data from its ear's data set of this test.</summary>
		protected void DeleteCurve<TDataSet, TCurveData>(IRemCurveViewModel remCurveViewModel, bool updateLegend = false)
			where TDataSet : ICollection<TCurveData>, ITestDataSet
			where TCurveData : BaseRemCurveData
		{
			GetSession(remCurveViewModel.Earside)?.OfType<TDataSet>().FirstOrDefault(set => set.TestId == TestId)?.Remove((TCurveData)remCurveViewModel.BaseRemCurveData);
			if (updateLegend)
			{
				UpdateLegend(remCurveViewModel.Earside);
			}
		}

		protected RemSession GetSession(Earside earside) => m_remViewModel.GetSession(earside);

		protected bool IsEarsideEnabled(int earsideIndex) => IsEarsideEnabled(earsideIndex.ToEarside());

		protected bool IsEarsideEnabled(Earside earside) => EarsideController.Earside == Earside.Both || EarsideController.Earside == earside;

		protected double GetRefLevel(Earside earside) => m_remViewModel.Core.GetRefLevel(earside);

		protected double GetRefLevel(ReferenceType referenceType, Earside earside) => m_remViewModel.Core.GetRefLevel(earside);

		/// <summary>The signal of the measurement, and its level where the curve has none yet.</summary>
		protected void SetCurveDataConditions(BaseRemCurveData curveData, Earside earside)
		{
			curveData.Conditions.SignalType = SignalType;
			curveData.Conditions.SignalLevel ??= SignalType.IsSilent() ? GetRefLevel(earside) : Level;
		}

		protected void UpdateAllCurves()
		{
			for (var i = 0; i < 2; i++)
			{
				m_visibleRemCurves.SetCollection(i, CreateVisibleCurves(i.ToEarside()));
			}
		}

		/// <summary>Makes the legends anew and shows them for the ear (or both).</summary>
		protected void UpdateLegend(Earside earside)
		{
			CreateLegendViewModels();
			if (earside != Earside.Right)
			{
				OnPropertyChanged(nameof(RemLeftGraphLegendViewModels));
			}
			if (earside != Earside.Left)
			{
				OnPropertyChanged(nameof(RemRightGraphLegendViewModels));
			}
		}

		protected void UpdateProgress() => OnPropertyChanged(nameof(Progress));
	}

	public abstract class BaseRemTargetTestViewModel : BaseRemTestViewModel, ITargetLevelControl
	{
		protected bool m_isHlMode;
		protected SpeechBananaTransform m_speechBananaTransform = new SpeechBananaTransform();

		protected BaseRemTargetTestViewModel(BaseRemViewModel remViewModel, TestId testId)
			: base(remViewModel, testId)
		{
		}

		protected virtual FittingCurveType FittingCurveType => FittingCurveType.Rear;

		public virtual LevelStatus LevelStatus { get; set; }

		public virtual bool IsLevelEnabled => !SignalType.IsSilent();

		/// <summary>Hearing-level mode: the side panels and targets follow it.</summary>
		public virtual bool IsHlMode
		{
			get => m_isHlMode;
			set
			{
				m_isHlMode = value;
				CreateSidePanels();
				UpdateTargets();
				OnPropertyChanged();
			}
		}

		public override void Activate(bool loadDefaults = true)
		{
			base.Activate(loadDefaults);
			UpdateTargets();
		}

		protected void UpdateTargets()
		{
			UpdateCurrentLevelTargets();
			UpdateSpeechBanana();
		}

		/// <summary>Each ear's targets from the fitting software, for the test's curve type.</summary>
		protected virtual void UpdateCurrentLevelTargets()
		{
			for (var i = 0; i < 2; i++)
			{
				if (m_remGraphViewModel[i] != null)
				{
					m_remGraphViewModel[i].Targets = m_remViewModel.GetTargetCalculator(i)?.CalculateTarget(FittingCurveType)?.ToList();
				}
			}
		}

		protected virtual void UpdateSpeechBanana(bool recalculate = false)
		{
			foreach (var graph in m_remGraphViewModel.Where(graph => graph != null))
			{
				graph.SpeechBananaOffset = m_speechBananaTransform.Offset;
			}
		}

		protected void UpdateLevelStatus() =>
			LevelStatus = IsSignalCalibrated || IsSignalCalibrationBypassed ? LevelStatus.Ready : LevelStatus.NotCalibrated;

		/// <summary>Green when the curve reaches its ear's targets in every band, else the ear's colour.</summary>
		protected void SetCurveColorByTarget(IRemCurveViewModel curveViewModel)
		{
			var targets = m_remGraphViewModel[curveViewModel.Earside.Index()]?.Targets;
			var points = curveViewModel.Points;
			var onTarget = targets != null && points != null && targets.All(t => points.Any(p => p.Frequency == t.Frequency && p.Output >= t.Value));
			curveViewModel.Color = onTarget ? Colors.Green : curveViewModel.Earside == Earside.Left ? Colors.Blue : Colors.Red;
		}
	}
}

namespace Modules.RemModule.ViewModels.ReXr
{
	/// <summary>The REM module's real-ear unaided/occluded test (plain here), shown as REUR, REUG, REOR and REOG.</summary>
	public class ReXrTestViewModel : BaseRemTargetTestViewModel
	{
		public ReXrTestViewModel(BaseRemViewModel remViewModel, TestId testId)
			: base(remViewModel, testId)
		{
		}
	}

	public class ReXrTestWrapper : ITestViewModel
	{
		private readonly ReXrTestViewModel m_testViewModel;

		public ReXrTestWrapper(ReXrTestViewModel testViewModel, TestId testId, ReXrTestWrapper pairedWrapper = null)
		{
			m_testViewModel = testViewModel;
			TestId = testId;
			PairedWrapper = pairedWrapper;
		}

		public TestId TestId { get; }

		/// <summary>The response test whose data this gain test derives from.</summary>
		public ReXrTestWrapper PairedWrapper { get; }

		public FrameworkElement View => m_testViewModel.View;
		public ObservableCollection<ISidePanel> SidePanels => m_testViewModel.SidePanels;
		public ISetup Setup => m_testViewModel.Setup;
		public void Activate(bool loadDefaults = true) => m_testViewModel.Activate(loadDefaults);
		public void Deactivate(bool resetTest) => m_testViewModel.Deactivate(resetTest);
		public bool Start(Earside earside, bool autoStop = false) => m_testViewModel.Start(earside, autoStop);
		public void Stop(bool saveData = false) => m_testViewModel.Stop(saveData);
		public void ClearData() => m_testViewModel.ClearData();
	}
}

namespace Modules.RemModule.ViewModels.OE
{
	/// <summary>The REM module's occlusion effect test (plain here).</summary>
	public class OETestViewModel : BaseRemTestViewModel
	{
		public OETestViewModel(BaseRemViewModel remViewModel)
			: base(remViewModel, TestId.OE)
		{
		}
	}
}

namespace Modules.RemModule.ViewModels.Mpo
{
	/// <summary>The REM module's maximum power output test (plain here).</summary>
	public class MpoTestViewModel : BaseRemTestViewModel
	{
		public MpoTestViewModel(BaseRemViewModel remViewModel)
			: base(remViewModel, TestId.Mpo)
		{
		}
	}
}
