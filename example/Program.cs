using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Interfaces.ModuleInterface;
using Modules.LsmModule;
using Modules.RemModule;

namespace Example
{
	/// <summary>
	///   The start: does the suite shell's part. It builds the module controller with the REM module in it, creates the
	///   LSM module through its ModuleCreator, activates it and shows its view in the main window.
	///   Started with "calibrate", it passes that parameter to the module, which then opens the mic calibration.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			var application = new Application();
			var moduleController = new ModuleController();
			moduleController.Modules.Add(new RemModule(moduleController));

			IModule module = new ModuleCreator().CreateModule(moduleController);
			moduleController.Modules.Add(module);
			if (args.Contains("calibrate"))
			{
				module.Parameters = "calibrate";
			}

			var mainWindow = new Window { Title = "Live Speech Map", Width = 1200, Height = 700 };
			application.MainWindow = mainWindow;
			if (module.IsAvailable)
			{
				module.Activate();
				var icon = module.Icon;
				DockPanel.SetDock(icon, Dock.Top);
				mainWindow.Content = new DockPanel { Children = { icon, module.View } };
			}
			application.Exit += (sender, e) => module.Deactivate();
			application.Run(mainWindow);
		}
	}
}
