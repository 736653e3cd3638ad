using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LedgerClient;

internal static class Program
{
    private static bool _faultShown;

    /// <summary>Show one calm, readable message for unexpected faults - never stack traces.</summary>
    private static void ShowFault()
    {
        try
        {
            if (_faultShown)
            {
                return;
            }
            _faultShown = true;
            MessageBox.Show(Brand.UnexpectedFaultText, Brand.ProductName,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch { /* keep quiet */ }
    }

    [STAThread]
    private static void Main()
    {
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += (_, _) => ShowFault();
        AppDomain.CurrentDomain.UnhandledException += (_, _) => ShowFault();
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            args.SetObserved();
            ShowFault();
        };

        try
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
        catch
        {
            ShowFault();
        }
    }
}
