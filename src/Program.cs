/*
 * Starts the application with WizardMainForm as its main window.
 */
namespace ObnoZa;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new WizardMainForm());
    }
}
