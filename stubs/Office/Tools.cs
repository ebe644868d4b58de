// Stand-in for the VSTO runtime (Microsoft.Office.Tools, its Outlook add-in base and factory) and for
// ClickOnce's ApplicationDeployment. Start, Stop and Ribbon are what the Office host calls on an add-in.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPaneCollection : IDisposable
    {
        public void BeginInit() { }
        public void EndInit() { }
        public void Dispose() { }
    }

    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string member);
        void StopCaching(object hostItem, string member);
        bool IsCached(object hostItem, string member);
        bool NeedsFill(object hostItem, string member);
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory
    {
        /// <summary>
        /// Every argument is ignored and the returned collection's methods are empty, so no task
        /// pane is ever created, unlike VSTO.
        /// </summary>
        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(object host, object container, string name, string identifier, object owner)
        {
            return new CustomTaskPaneCollection();
        }
    }

    public abstract class OutlookAddInBase
    {
        readonly IServiceProvider serviceProvider;
        public event EventHandler Startup, Shutdown;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// This is always null here, whereas VSTO gives the runtime's cached-data host.
        /// </summary>
        protected ICachedDataHost DataHost => null;
        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;
        protected void BeginInit() { }
        protected void EndInit() { }
        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)serviceProvider.GetService(type);

        public void Start()
        {
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        public void Stop() { OnShutdown(); }
        public IRibbonExtensibility Ribbon() => CreateRibbonExtensibilityObject();
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }
}

namespace System.Deployment.Application
{
    public class InvalidDeploymentException : Exception
    {
        public InvalidDeploymentException() : base("Application identity is not set.") { }
    }

    /// <summary>Answers as for an application not deployed by ClickOnce.</summary>
    public class ApplicationDeployment
    {
        public static ApplicationDeployment CurrentDeployment => throw new InvalidDeploymentException();
        public bool IsFirstRun => false;
    }
}
