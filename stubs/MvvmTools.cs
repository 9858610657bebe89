// Stand-in for Seldavex.MvvmTools, the suite's MVVM library: commands, property change helpers, live collections
// that follow their sources, and window helpers. Only the members that the LSM module and the other stand-ins use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Commands
{
	public class ManualCommand : ICommand
	{
		private readonly Action m_execute;
		private readonly Func<bool> m_canExecute;

		public ManualCommand(Action execute, Func<bool> canExecute = null)
		{
			m_execute = execute;
			m_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => m_canExecute?.Invoke() ?? true;

		public void Execute(object parameter) => m_execute();

		/// <summary>Asks the bound controls to evaluate CanExecute again.</summary>
		public void Update() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	public class GenericManualCommand<T> : ICommand
	{
		private readonly Action<T> m_execute;
		private readonly Func<T, bool> m_canExecute;

		public GenericManualCommand(Action<T> execute, Func<T, bool> canExecute = null)
		{
			m_execute = execute;
			m_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => m_canExecute?.Invoke((T)parameter) ?? true;

		public void Execute(object parameter) => m_execute((T)parameter);

		public void Update() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}
}

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
	public interface IWindowViewModel
	{
		/// <summary>The window class that shows this view model.</summary>
		Type WindowsType { get; }
	}

	public interface IDialogHelper
	{
		/// <summary>Opens a window of <c>viewModel.WindowsType</c>, or shows the main window again when null.</summary>
		void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenChanged = null);

		void HideWindow();

		void CloseWindow(IWindowViewModel viewModel);
	}
}

namespace Seldavex.MvvmTools.Helpers.Implementations
{
	public class PropertyChangeHelper : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(value, field))
			{
				return false;
			}
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}

	/// <summary>A struct handed around by reference, for results such as a window's last position.</summary>
	public class StructRef<T> where T : struct
	{
		public T Value { get; set; }

		public static explicit operator T(StructRef<T> reference) => reference.Value;
	}

	/// <summary>Calls a handler for the PropertyChanged of every element that is in the collection.</summary>
	public class CollectionElementPropertyObserver<T>
	{
		private readonly IEnumerable<T> m_collection;
		private readonly PropertyChangedEventHandler m_handler;
		private readonly List<INotifyPropertyChanged> m_observed = new List<INotifyPropertyChanged>();

		public CollectionElementPropertyObserver(IEnumerable<T> collection, PropertyChangedEventHandler handler)
		{
			m_collection = collection;
			m_handler = handler;
			if (collection is INotifyCollectionChanged notifying)
			{
				notifying.CollectionChanged += (sender, args) => Observe();
			}
			Observe();
		}

		private void Observe()
		{
			m_observed.ForEach(element => element.PropertyChanged -= m_handler);
			m_observed.Clear();
			m_observed.AddRange(m_collection.OfType<INotifyPropertyChanged>());
			m_observed.ForEach(element => element.PropertyChanged += m_handler);
		}
	}

	public static class WindowsPositionHelper
	{
		public static void RecallPosition(Rect position, Window window)
		{
			if (position.Width > 0 && position.Height > 0)
			{
				window.Left = position.Left;
				window.Top = position.Top;
				window.Width = position.Width;
				window.Height = position.Height;
			}
		}

		public static Rect StorePosition(Window window) => new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
	}
}

namespace Seldavex.MvvmTools.Collections.Interfaces
{
	public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged
	{
	}
}

namespace Seldavex.MvvmTools.Collections
{
	/// <summary>
	///   A collection that follows its sources: it is rebuilt from them whenever one of them changes.
	///   With <c>weakEvents</c> it listens through a weak event, so that it doesn't keep itself alive through its sources.
	/// </summary>
	public abstract class FollowingObservableCollection<TSource, T> : ObservableCollection<T>, IObservableCollection<T>
	{
		private readonly bool m_weakEvents;

		protected FollowingObservableCollection(bool weakEvents)
		{
			m_weakEvents = weakEvents;
		}

		protected void Follow(IEnumerable<TSource> source)
		{
			if (source is INotifyCollectionChanged notifying)
			{
				if (m_weakEvents)
				{
					CollectionChangedEventManager.AddHandler(notifying, OnSourceChanged);
				}
				else
				{
					notifying.CollectionChanged += OnSourceChanged;
				}
			}
		}

		protected void Unfollow(IEnumerable<TSource> source)
		{
			if (source is INotifyCollectionChanged notifying)
			{
				CollectionChangedEventManager.RemoveHandler(notifying, OnSourceChanged);
				notifying.CollectionChanged -= OnSourceChanged;
			}
		}

		protected virtual void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs args) => Rebuild();

		protected void Rebuild()
		{
			Clear();
			foreach (var item in Build())
			{
				Add(item);
			}
		}

		protected abstract IEnumerable<T> Build();
	}

	/// <summary>Each item of the source, converted; the converted items of unchanged source items are kept.</summary>
	public class ConverterObservableCollection<TSource, TTarget> : FollowingObservableCollection<TSource, TTarget>
	{
		private readonly IEnumerable<TSource> m_source;
		private readonly Func<TSource, TTarget> m_converter;

		public ConverterObservableCollection(IEnumerable<TSource> source, Func<TSource, TTarget> converter, bool weakEvents = true)
			: base(weakEvents)
		{
			m_source = source ?? Enumerable.Empty<TSource>();
			m_converter = converter;
			Rebuild();
			Follow(m_source);
		}

		protected override IEnumerable<TTarget> Build() => m_source.Select(m_converter).ToList();

		protected override void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					for (var i = 0; i < args.NewItems.Count; i++)
					{
						Insert(args.NewStartingIndex + i, m_converter((TSource)args.NewItems[i]));
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					for (var i = 0; i < args.OldItems.Count; i++)
					{
						RemoveAt(args.OldStartingIndex);
					}
					break;
				default:
					Rebuild();
					break;
			}
		}
	}

	public class CastObservableCollection<TSource, TTarget> : ConverterObservableCollection<TSource, TTarget>
	{
		public CastObservableCollection(IEnumerable<TSource> source, bool weakEvents = true)
			: base(source, item => (TTarget)(object)item, weakEvents)
		{
		}
	}

	public class FilteredObservableCollection<T> : FollowingObservableCollection<T, T>
	{
		private readonly IEnumerable<T> m_source;
		private readonly Func<T, bool> m_filter;

		public FilteredObservableCollection(IEnumerable<T> source, Func<T, bool> filter, bool weakEvents = true)
			: base(weakEvents)
		{
			m_source = source ?? Enumerable.Empty<T>();
			m_filter = filter;
			Rebuild();
			Follow(m_source);
		}

		protected override IEnumerable<T> Build() => m_source.Where(m_filter).ToList();
	}

	/// <summary>The items of several collections one after the other; each part can be given later.</summary>
	public class MergingObservableCollection<T> : FollowingObservableCollection<T, T>
	{
		private readonly IEnumerable<T>[] m_parts;

		public MergingObservableCollection(params IEnumerable<T>[] parts)
			: base(false)
		{
			m_parts = parts;
			Array.ForEach(m_parts, Follow);
			Rebuild();
		}

		public IEnumerable<T> GetCollection(int index) => m_parts[index] ?? Enumerable.Empty<T>();

		public void SetCollection(int index, IEnumerable<T> part)
		{
			Unfollow(m_parts[index]);
			m_parts[index] = part;
			Follow(part);
			Rebuild();
		}

		protected override IEnumerable<T> Build() => m_parts.SelectMany(part => part ?? Enumerable.Empty<T>()).ToList();
	}
}
