using System.Windows.Forms;

namespace ObnoZa
{
    /// <summary>
    /// Stages an installation passes through. Error is a separate terminal state next to Complete.
    /// </summary>
    public enum InstallStage
    {
        Preparing,
        Building,
        Copying,
        CreatingShortcuts,
        Finalizing,
        Complete,
        Error
    }

    /// <summary>
    /// How the build is produced: either needing an installed .NET runtime or bundling it.
    /// </summary>
    public enum BuildType
    {
        FrameworkDependent,
        SelfContained,
        SelfContainedReadyToRun
    }
}
