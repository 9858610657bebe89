// Stand-in for the suite's shell and module SDK (Common.Interfaces.ModuleInterface, Modules.BaseModule.*): the module
// controller with its settings manager (one instance per settings type), sessions (one REM session per ear), hardware
// manager (no CD drive) and dialog helper; the module and side panel base classes; and the REM module itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Common.Data.Rem.Session;
using Common.Interfaces.Config;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Common.Interfaces.ModuleInterface
{
	public interface IModule
	{
		ModuleId ModuleId { get; }
		object Parameters { get; set; }
		bool IsAvailable { get; }
		FrameworkElement Icon { get; }
		FrameworkElement View { get; }
		void Activate();
		void Deactivate();
	}

	public interface IModuleCreator
	{
		IModule CreateModule(IModuleController moduleController);
	}

	public interface IHardwareManager
	{
		bool IsCdRomAvailable { get; }
	}

	public interface IModuleController
	{
		IList<IModule> Modules { get; }
		IList<RemSession> Sessions { get; }
		ISettingsManager SettingsManager { get; }
		IHardwareManager HardwareManager { get; }
		IDialogHelper DialogHelper { get; }
	}

	/// <summary>The shell's module controller.</summary>
	public class ModuleController : IModuleController, ISettingsManager, IHardwareManager
	{
		private readonly Dictionary<Type, object> m_settings = new Dictionary<Type, object>();

		public IList<IModule> Modules { get; } = new List<IModule>();

		public IList<RemSession> Sessions { get; } = new List<RemSession>
		{
			new RemSession(ModuleId.Rem, Earside.Left),
			new RemSession(ModuleId.Rem, Earside.Right),
		};

		public ISettingsManager SettingsManager => this;
		public IHardwareManager HardwareManager => this;
		public IDialogHelper DialogHelper { get; } = new DialogHelper();
		public bool IsCdRomAvailable => false;

		public T GetSetting<T>() where T : new()
		{
			if (!m_settings.TryGetValue(typeof(T), out var settings))
			{
				m_settings[typeof(T)] = settings = new T();
			}
			return (T)settings;
		}
	}

	internal class DialogHelper : IDialogHelper
	{
		private readonly Dictionary<IWindowViewModel, Window> m_windows = new Dictionary<IWindowViewModel, Window>();

		public void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenChanged = null)
		{
			if (viewModel == null)
			{
				Application.Current.MainWindow.Show();
				return;
			}
			var window = (Window)Activator.CreateInstance(viewModel.WindowsType);
			window.DataContext = viewModel;
			m_windows[viewModel] = window;
			window.Closed += (sender, args) =>
			{
				m_windows.Remove(viewModel);
				onOpenChanged?.Invoke(window, false);
			};
			onOpenChanged?.Invoke(window, true);
			window.Show();
		}

		public void HideWindow() => Application.Current.MainWindow.Hide();

		public void CloseWindow(IWindowViewModel viewModel)
		{
			if (m_windows.TryGetValue(viewModel, out var window))
			{
				window.Close();
			}
		}
	}
}

namespace Modules.BaseModule
{
	public abstract class Module : IModule
	{
		protected Module(IModuleController moduleController, ModuleId moduleId)
		{
			ModuleController = moduleController;
			ModuleId = moduleId;
		}

		public IModuleController ModuleController { get; }
		public ModuleId ModuleId { get; }
		public object Parameters { get; set; }
		public virtual BaseModuleViewModel ViewModel => null;
		public virtual FrameworkElement Icon => null;
		public virtual FrameworkElement View => ViewModel?.View;
		public virtual bool IsAvailable => true;
		public virtual void Activate() => ViewModel?.Activate();
		public virtual void Deactivate() => ViewModel?.Deactivate();
	}
}

namespace Modules.BaseModule.ViewModels
{
	public abstract class BaseModuleViewModel : PropertyChangeHelper
	{
		protected readonly IModuleController m_moduleController;

		protected BaseModuleViewModel(Module module)
		{
			m_moduleController = module.ModuleController;
		}

		public IModuleController ModuleController => m_moduleController;

		/// <summary>What the shell shows of the module.</summary>
		public FrameworkElement View { get; protected set; }

		public abstract void Activate();

		public abstract void Deactivate();
	}

	/// <summary>An element of a module's test list.</summary>
	public interface ITestViewModel
	{
		TestId TestId { get; }
		FrameworkElement View { get; }
		ObservableCollection<ISidePanel> SidePanels { get; }
		ISetup Setup { get; }
		void Activate(bool loadDefaults = true);
		void Deactivate(bool resetTest);
		bool Start(Earside earside, bool autoStop = false);
		void Stop(bool saveData = false);
		void ClearData();
	}
}

namespace Modules.BaseModule.ViewModels.Common
{
	public interface ISidePanel
	{
		FrameworkElement Icon { get; }
		FrameworkElement Content { get; }
		bool IsExpanded { get; }
	}

	public class BaseSidePanel : ISidePanel
	{
		public BaseSidePanel(FrameworkElement icon, FrameworkElement content, bool isExpanded = true)
		{
			Icon = icon;
			Content = content;
			IsExpanded = isExpanded;
		}

		public FrameworkElement Icon { get; }
		public FrameworkElement Content { get; }
		public bool IsExpanded { get; }
	}
}

namespace Modules.RemModule
{
	/// <summary>The suite's REM module, whose tests the LSM module borrows: present, with nothing shown of its own.</summary>
	public class RemModule : Module
	{
		public RemModule(IModuleController moduleController)
			: base(moduleController, ModuleId.Rem)
		{
		}
	}
}
