/*
 * Caliburn bootstrapper: registers the window manager, the event aggregator, the one
 * CompetitionViewModel and the view models in a SimpleContainer. At startup it opens the master
 * database that App.config names, in TimingDb's data folder, hands it to EventManager and shows
 * the main window.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using dalnoRio.DB.Dapper;
using dalnoRio.ViewModel;
using dalnoRio.ViewModels;
using EventManager = dalnoRio.DB.EventManager;

namespace dalnoRio
{
    public class AppBootstrapper : BootstrapperBase
    {
        private SimpleContainer m_container;

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            m_container = new SimpleContainer();
            m_container.Singleton<IWindowManager, WindowManager>();
            m_container.Singleton<IEventAggregator, EventAggregator>();
            m_container.Singleton<CompetitionViewModel>();
            m_container.Singleton<EditCourseViewModel>();
            m_container.Singleton<ManageEmitHardwareViewModel>();
            m_container.Singleton<CompetitionInformationViewModel>();
            m_container.Singleton<CoursesInformationViewModel>();
            m_container.Singleton<MainWindowViewModel>();
        }

        protected override object GetInstance(Type service, string key)
        {
            return m_container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return m_container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            m_container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            Directory.CreateDirectory(TimingDb.DataFolder);
            AppDomain.CurrentDomain.SetData("DataDirectory", TimingDb.DataFolder);
            var master = ConfigurationManager.ConnectionStrings["Master"];
            EventManager.Initialize(TimingDb.GetEventsDbConnection(master.ProviderName, master.ConnectionString));

            DisplayRootViewFor<MainWindowViewModel>();
        }
    }
}
