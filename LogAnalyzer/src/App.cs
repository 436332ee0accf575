/*
 * Keeps the application to one running instance through a named mutex taken at startup, and loads
 * referenced assemblies from resources embedded in this executable when normal probing cannot find
 * them. The constructor registers the resolve handler before OnStartup runs, so it is in place for
 * any later load. The mutex is kept in a field from OnStartup until Dispose releases it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace LogAnalyzer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        /// <summary>
        /// Set only by OnStartup and kept only by the first instance; Dispose releases it.
        /// </summary>
        private Mutex _instanceMutex = null;
        private bool createdNew = true;

        public App()
            : base()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The Global\ prefix puts the name in the machine-wide kernel namespace, so instances
            // in other sessions see the same mutex; createdNew is false when another process
            // already created it.
            _instanceMutex = new Mutex(true, @"Global\LogAnalysisTool", out createdNew);
            if (!createdNew)
            {
                // This duplicate instance does not own the mutex, so the reference is dropped
                // before exiting.
                _instanceMutex = null;
                Application.Current.Shutdown();
                var currentProc = Process.GetCurrentProcess();
                // Ends this duplicate process immediately after requesting shutdown.
                currentProc.Kill();
            }
            else
                base.OnStartup(e);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Tracing is off; setting this to true writes each resolve step to the trace
            // listeners.
            bool bLoadTrace = false;
            AssemblyName asm = new AssemblyName(args.Name);

            Trace.WriteLineIf(bLoadTrace, "AssemblyResolve, args.Name = " + args.Name + ", asm.Name = " + asm.Name + ", Culture Info = " + asm.CultureInfo?.ToString());

            // A request for an assembly named Foo, whatever its version or culture, looks for the
            // embedded resource "LogAnalyzer.Foo.dll".
            string resourceName = "LogAnalyzer." + asm.Name + ".dll";
            using (Stream stream =
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Trace.WriteLineIf(bLoadTrace, "AssemblyResolve, resource not located.");
                    // Returning null tells the runtime this handler cannot supply the assembly, so
                    // the load fails as it would without the handler.
                    return null;
                }

                Trace.WriteLineIf(bLoadTrace, "AssemblyResolve, resource located. Length = " + stream.Length.ToString());

                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                // The whole resource is read into memory and loaded from the byte array.
                return Assembly.Load(assemblyData);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose call do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_instanceMutex != null)
                        _instanceMutex.Dispose();

                    _instanceMutex = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// 處置由 Managed 資源使用的所有資源。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
