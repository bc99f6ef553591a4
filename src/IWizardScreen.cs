/*
 * Contract every wizard page implements so WizardController can show, hide and gate navigation.
 */
using System.Windows.Forms;

namespace ObnoZa
{
    public interface IWizardScreen
    {
        void Initialize(WizardController controller);
        void ShowScreen(Form containerForm);
        void HideScreen();
        void OnEntering();
        void OnLeaving();
        bool CanNavigateNext();
    }
}
