// Stand-in for the suite SDK's enums, measurement data, sessions, targets and playlists
// (Common.Interfaces.*, Common.Data.*), and its percentile processor, which does the real computation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Data.Rem.TestData;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Enums
{
	public enum Earside { Left, Right, Both }

	public enum ModuleId { Rem, Lsm }

	public enum TestId { ReXr, Reur, Reug, Reor, Reog, Rub, Sss, Percentile, OE, Mpo, LiveSpeechMap, Lsm, LevelLsm, AudImp, Ag, Bers }

	public enum SignalType { Carrot, Pink, RubSsn, File, Cd, UserMedia, IntegratedMic, RemMicXLr, RemMicText, RemMicAux }

	public enum LsmCurveType { Peaks, Average, Lsm, Lts, Fall, PercentileTargets }

	public enum PercentileCurveType { C1, C2 }

	public enum RemCurveType { TargetOverlaySchroder, LTAS, Percentile }

	public enum RemOutputType { Raw }

	public enum ReferenceType { Reference94 }

	public enum LevelStatus { Ready, NotCalibrated }

	public enum RegulationProcessState { Idle, MovingToTarget, Stable }

	public enum InterpolationMethod { Linear, Spline }

	public static class EnumExtensions
	{
		public static int Index(this Earside earside) => (int)earside;

		public static Earside ToEarside(this int index) => (Earside)index;

		public static bool IsFile(this SignalType signalType) => signalType == SignalType.File;

		/// <summary>The signal is picked up live by a microphone instead of being generated.</summary>
		public static bool IsMicrophone(this SignalType signalType) => signalType >= SignalType.IntegratedMic;

		/// <summary>The suite plays nothing: the REM microphones measure an outside talker.</summary>
		public static bool IsSilent(this SignalType signalType) => signalType >= SignalType.RemMicXLr;

		public static bool IsStabilizing(this RegulationProcessState state) => state == RegulationProcessState.MovingToTarget;
	}
}

namespace Common.Interfaces.Core.Common
{
	/// <summary>The level measured in one frequency band.</summary>
	public class ProbePoint
	{
		public ProbePoint(int frequency, double output)
		{
			Frequency = frequency;
			Output = output;
		}

		public int Frequency { get; }

		public double Output { get; }
	}

	public interface ITestSignal
	{
		SignalType SignalType { get; set; }
		double Level { get; set; }
		int SubSignalIndex { get; set; }
		Playlists.IPlaylist Playlist { get; set; }
		Playlists.IMediaPlayer CdPlayer { get; }
	}

	public interface IEarsideController
	{
		/// <summary>The ears that the running test measures.</summary>
		Earside Earside { get; set; }
	}
}

namespace Common.Interfaces.Playlists
{
	public interface IPlaylist
	{
		IList<string> Files { get; }
		int? CalibrationTrackIndex { get; }
	}

	public interface IMediaPlayer
	{
		IPlaylist Playlist { get; }
	}

	public interface IPlaylistManager
	{
		IList<IPlaylist> Playlists { get; }
	}
}

namespace Common.Interfaces.Core.Rem.Lsm
{
	/// <summary>Keeps each band's levels of the frames it is given and computes their percentiles.</summary>
	public class PercentileProcessor
	{
		private readonly List<double[]> m_frames = new List<double[]>();
		private readonly bool m_interpolate;

		public PercentileProcessor(IList<int> percentages, bool interpolate)
		{
			Percentages = percentages;
			m_interpolate = interpolate;
		}

		public IList<int> Percentages { get; set; }

		public void Process(ProbePoint[] points) => m_frames.Add(points.Select(p => p.Output).ToArray());

		public void Reset() => m_frames.Clear();

		/// <summary>
		///   Fills one row per percentage: the level per band below which that share of the frames lies.
		///   False while there are no frames.
		/// </summary>
		public bool GetPercentiles(ref double[][] points)
		{
			if (m_frames.Count == 0)
			{
				return false;
			}
			var bands = m_frames[0].Length;
			var sorted = Enumerable.Range(0, bands).Select(band => m_frames.Select(f => f[band]).OrderBy(l => l).ToArray()).ToArray();
			points = Percentages.Select(p => sorted.Select(levels => Percentile(levels, p)).ToArray()).ToArray();
			return true;
		}

		private double Percentile(double[] sorted, int percentage)
		{
			if (!m_interpolate)
			{
				return sorted[Math.Max(0, (int)Math.Ceiling(percentage / 100.0 * sorted.Length) - 1)];
			}
			var rank = percentage / 100.0 * (sorted.Length - 1);
			var below = (int)Math.Floor(rank);
			var above = Math.Min(below + 1, sorted.Length - 1);
			return sorted[below] + (sorted[above] - sorted[below]) * (rank - below);
		}
	}
}

namespace Common.Interfaces.Data
{
	public interface ITestDataSet
	{
		/// <summary>The test that looks this data set up.</summary>
		TestId TestId { get; }
	}
}

namespace Common.Interfaces.Targets
{
	public enum FittingCurveType { Rear, REDD, Percentile }

	public struct GainPoint
	{
		public GainPoint(short frequency, float value)
		{
			Frequency = frequency;
			Value = value;
		}

		public short Frequency { get; }

		public float Value { get; }
	}

	public interface ITargetCalculator
	{
		IEnumerable<GainPoint> CalculateTarget(FittingCurveType curveType);
	}

	public interface ITargetCalculatorManager
	{
		ITargetCalculator GetTargetCalculator(int earsideIndex);
	}

	public static class FittingCurveTypeExtensions
	{
		public static FittingCurveType ToFittingCurveType(this LsmCurveType curveType) =>
			curveType == LsmCurveType.PercentileTargets ? FittingCurveType.Percentile : FittingCurveType.Rear;

		public static FittingCurveType ToFittingCurveType(this RemCurveType curveType, TestId testId) =>
			curveType == RemCurveType.Percentile || testId == TestId.LevelLsm ? FittingCurveType.Percentile : FittingCurveType.Rear;
	}
}

namespace Common.Data.Rem.TestData
{
	public class RemCurveConditions
	{
		public SignalType SignalType { get; set; }
		public RemOutputType OutputType { get; set; }
		public double? SignalLevel { get; set; }
	}

	/// <summary>One measured curve; raises PropertyChanged when its points change.</summary>
	public class BaseRemCurveData : PropertyChangeHelper
	{
		public RemCurveConditions Conditions { get; } = new RemCurveConditions();

		public string Comment { get; set; }
	}
}

namespace Common.Data.Rem.Lsm
{
	public class LsmCurveData : BaseRemCurveData
	{
		private ProbePoint[] m_peaks;
		private ProbePoint[] m_ltas;

		public ProbePoint[] Peaks
		{
			get => m_peaks;
			set { m_peaks = value; OnPropertyChanged(); }
		}

		public ProbePoint[] Ltas
		{
			get => m_ltas;
			set { m_ltas = value; OnPropertyChanged(); }
		}
	}

	public class LsmDataSet : ObservableCollection<LsmCurveData>, ITestDataSet
	{
		public TestId TestId => TestId.Rub;
	}
}

namespace Common.Data.Rem.Percentile
{
	public class PercentileCurveData : BaseRemCurveData
	{
		public int[] Percentiles { get; set; }

		/// <summary>One row per percentile, one level per band.</summary>
		public double[][] Points { get; set; }

		public void NotifyPointsUpdated() => OnPropertyChanged(nameof(Points));
	}

	public class PercentileDataSet : ObservableCollection<PercentileCurveData>, ITestDataSet
	{
		public TestId TestId => TestId.Percentile;
	}
}

namespace Common.Data.Rem.Session
{
	/// <summary>The data sets of one ear's REM session.</summary>
	public class RemSession : List<ITestDataSet>
	{
		public RemSession(ModuleId moduleId, Earside earside)
		{
			ModuleId = moduleId;
			Earside = earside;
		}

		public ModuleId ModuleId { get; }

		public Earside Earside { get; }

		public DateTime Group { get; set; }
	}
}
