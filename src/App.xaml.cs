/*
 * At startup this sets the application-wide culture and WPF defaults from the saved settings.
 * Dispatcher exceptions are logged instead of ending the process.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WRA
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Settings settings = XMLManager.Load_Settings();

            // Any failure here falls back to en-GB formatting with an en UI language and is
            // logged. That includes a null settings object or an unknown culture name.
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(settings.CultureName);
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(settings.UICultureName);
            }
            catch
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
                WRALog.WriteError(string.Format("Failed to load Cultures, loading default ones (Culture: {0}, UICulture: {1})", System.Threading.Thread.CurrentThread.CurrentCulture.Name, System.Threading.Thread.CurrentThread.CurrentUICulture.Name));
            }

            // By default WPF elements format bound values with their Language property, not the
            // thread culture. Overriding the metadata for FrameworkElement makes elements use the
            // culture chosen above.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
            // Lowers the default animation frame rate to 10 per second for every Timeline that
            // does not set its own.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 10 });
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WRALog.WriteError("Unhandled exception", e.Exception);
            // Marking the exception as handled keeps the application running after it is logged.
            e.Handled = true;
        }
    }
}
