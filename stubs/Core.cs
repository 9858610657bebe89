// Stand-in for the REM measuring hardware (Common.Interfaces.Core.RemHit): the core, its level regulator and its
// calibration. While it runs, a timer makes one frame of band levels per enabled ear: a talker at the test signal's level.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.Settings.Sound;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Core.RemHit
{
	public interface IStabilizedRemRegulator : INotifyPropertyChanged
	{
		RegulationProcessState ProcessState { get; }
	}

	public interface ILevelRegulator2 : IStabilizedRemRegulator
	{
	}

	public interface IRemCalibration
	{
	}

	public interface IRemCore
	{
		event Action<Earside, ProbePoint[]> OnPeakData;
		event Action<Earside, ProbePoint[]> OnStableData;
		int CoreNumber { get; }
		ITestSignal TestSignal { get; }
		double AveragingTime { get; set; }
		RmsWeighting RmsWeightingType { get; set; }
		DateTime LastStopTime { get; }
		void Reset();
	}

	/// <summary>The simulated hardware: one core an ear, with its test signal, level regulator and calibration.</summary>
	internal sealed class SimulatedRemCore : PropertyChangeHelper, IRemCore, ILevelRegulator2, IRemCalibration, ITestSignal, IEarsideController
	{
		private static readonly int[] Bands = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
		private readonly DispatcherTimer m_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(125) };
		private readonly Random m_random = new Random();
		private readonly double[][] m_ltas = new double[2][];
		private readonly double[] m_refLevel = new double[2];
		private int m_frames;
		private double m_level;
		private RegulationProcessState m_processState;

		public SimulatedRemCore()
		{
			m_timer.Tick += (sender, args) => MakeFrames();
		}

		public event Action<Earside, ProbePoint[]> OnPeakData;
		public event Action<Earside, ProbePoint[]> OnStableData;

		public int CoreNumber => 2;
		public ITestSignal TestSignal => this;
		public double AveragingTime { get; set; } = 1;
		public RmsWeighting RmsWeightingType { get; set; }
		public DateTime LastStopTime { get; private set; }
		public Earside Earside { get; set; }

		/// <summary>Frames since the start or the last reset.</summary>
		public int Frames => m_frames;

		public RegulationProcessState ProcessState
		{
			get => m_processState;
			private set => SetProperty(value, ref m_processState);
		}

		#region ITestSignal

		public SignalType SignalType { get; set; }
		public int SubSignalIndex { get; set; }
		public IPlaylist Playlist { get; set; }

		/// <summary>The hardware has no CD drive.</summary>
		public IMediaPlayer CdPlayer => null;

		/// <summary>Setting the level while running moves the regulator to the new target.</summary>
		public double Level
		{
			get => m_level;
			set
			{
				m_level = value;
				if (m_timer.IsEnabled)
				{
					ProcessState = RegulationProcessState.MovingToTarget;
				}
			}
		}

		#endregion

		/// <summary>Starts measuring the ears of <see cref="Earside"/>.</summary>
		public void Start()
		{
			Reset();
			ProcessState = RegulationProcessState.MovingToTarget;
			m_timer.Start();
		}

		public void Stop()
		{
			m_timer.Stop();
			LastStopTime = DateTime.Now;
			ProcessState = RegulationProcessState.Idle;
		}

		public void Reset()
		{
			m_frames = 0;
			Array.Clear(m_ltas, 0, 2);
		}

		/// <summary>The level of the ear's last frame, all bands together, in dB SPL.</summary>
		public double GetRefLevel(Earside earside) => m_refLevel[earside.Index()];

		/// <summary>The ear's long-term average spectrum over <see cref="AveragingTime"/>.</summary>
		public ProbePoint[] GetStableData(Earside earside) =>
			m_ltas[earside.Index()]?.Select((level, i) => new ProbePoint(Bands[i], level)).ToArray();

		private void MakeFrames()
		{
			m_frames++;
			var weight = Math.Max(1.0 / m_frames, m_timer.Interval.TotalSeconds / Math.Max(AveragingTime, m_timer.Interval.TotalSeconds));
			for (var ear = 0; ear < 2; ear++)
			{
				if (!m_timer.IsEnabled || (Earside != Earside.Both && Earside.Index() != ear))
				{
					continue;
				}
				var levels = Bands.Select(band => m_level - 10 + (m_random.NextDouble() - 0.5) * 20).ToArray();
				m_refLevel[ear] = 10 * Math.Log10(levels.Sum(l => Math.Pow(10, l / 10)));
				var ltas = m_ltas[ear] ??= (double[])levels.Clone();
				for (var band = 0; band < levels.Length; band++)
				{
					ltas[band] += (levels[band] - ltas[band]) * weight;
				}
				OnPeakData?.Invoke(ear.ToEarside(), Bands.Select((band, i) => new ProbePoint(band, levels[i])).ToArray());
				OnStableData?.Invoke(ear.ToEarside(), GetStableData(ear.ToEarside()));
			}
			if (m_timer.IsEnabled)
			{
				ProcessState = RegulationProcessState.Stable;
			}
		}
	}
}
