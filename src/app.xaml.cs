/*
 * Registers global exception handlers at startup so that errors on the UI dispatcher and in
 * unobserved tasks do not end the application.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace D500point4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(this.App_Startup);
            this.Exit += new ExitEventHandler(this.App_Exit);
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled stops WPF from ending the process, and the failed
                // operation is dropped.
                e.Handled = true;
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Raised for exceptions that no other handler caught, on any thread; when IsTerminating is
        /// true, the process still ends after this runs.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Builds text from the exception: its Message when the object is an Exception,
            // otherwise the object's string form.
            StringBuilder sb = new StringBuilder();
            if(e.IsTerminating)
            {

            }
            //프로세스 종료됨
            if (e.ExceptionObject is Exception)
                sb.Append(((Exception)e.ExceptionObject).Message);
            else
                sb.Append(e.ExceptionObject);
        }


        
       
        /// <summary>
        /// SetObserved stops a faulted task whose exception was never read from being escalated
        /// when the task is finalized.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            //프로세스 종료 안됨
            e.SetObserved();
        }


    }
}
