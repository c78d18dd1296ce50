/*
 * Shows the activation window, awaits its result, and then either shuts down or opens the main
 * window. OnExplicitShutdown keeps the process alive while the activation window closes before any
 * main window exists. Once MainWindow is assigned, closing that window ends the app.
 */
using System;
using System.Windows;

namespace AdShield
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            var act = new ActivationWindow();
            act.Show();

            bool ok = await act.RunActivationFlowAsync();
            act.Close();

            if (!ok)
            {
                Shutdown();
                return;
            }

            var main = new MainWindow();

            // <-- EN KRİTİK SATIR
            MainWindow = main;

            // Artık güvenle:
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            main.Show();
        }
    }
}
