using System.Collections.ObjectModel;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.LsmModule.ViewModels.LiveSpeechMap
{
	/// <summary>
	///   Shows the one <see cref="LsmTestViewModel"/> in the test list under its own test id (Rub, Sss),
	///   and hands every call to it.
	/// </summary>
	internal class LsmTestWrapper : ITestViewModel
	{
		private readonly LsmTestViewModel m_testViewModel;

		public LsmTestWrapper(LsmTestViewModel testViewModel, TestId testId)
		{
			m_testViewModel = testViewModel;
			TestId = testId;
		}

		public TestId TestId { get; }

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
