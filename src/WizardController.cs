/*
 * Keeps the ordered list of wizard screens and the current position, moves between them and
 * reports the state through NavigationChanged. Each move calls OnLeaving and HideScreen on the old
 * screen, then ShowScreen and OnEntering on the new one. Screens therefore save input on the way
 * out and load it on the way in. The list changes at run time:
 * ClearAndRebuildScreensAfterProjectSelection replaces the pages between ProjectSelectionScreen
 * and ReviewScreen with one page per selected project. WizardData is the one shared store that
 * screens read selections from and write configurations into.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObnoZa
{
    public class WizardController
    {
        /// <summary>
        /// Created once with the controller and shared by every screen through Initialize.
        /// </summary>
        public WizardData WizardData { get; } = new WizardData();
        
        private readonly Form _containerForm;
        private readonly List<IWizardScreen> _screens;
        private IWizardScreen? _currentScreen;
        /// <summary>
        /// Stays -1 until Start; the step shown to the user is this value plus one.
        /// </summary>
        private int _currentScreenIndex = -1;

        public event EventHandler<WizardNavigationEventArgs>? NavigationChanged;
        public event EventHandler? WizardCompleted;

        public WizardController(Form containerForm)
        {
            _containerForm = containerForm;
            _screens = new List<IWizardScreen>();
        }

        /// <summary>
        /// Screens appear in the order of these calls, and each gets this controller before it is
        /// ever shown.
        /// </summary>
        public void AddScreen(IWizardScreen screen)
        {
            _screens.Add(screen);
            screen.Initialize(this);
        }

        /// <summary>
        /// Inserts in the given order right after the current screen. Example: at index 1,
        /// inserting A and B puts A at 2 and B at 3, and the old index-2 screen moves to 4. No
        /// NavigationChanged is raised, so the shown total changes only on the next navigation or
        /// UpdateNavigationState.
        /// </summary>
        public void InsertScreensAfterCurrent(List<IWizardScreen> screensToInsert)
        {
            int insertIndex = _currentScreenIndex + 1;
            foreach (var screen in screensToInsert)
            {
                screen.Initialize(this);
                _screens.Insert(insertIndex, screen);
                insertIndex++;
            }
        }

        /// <summary>
        /// Example: with 8 screens and afterIndex 1, 6 screens follow; minus 3 leaves 3, so indices
        /// 2 to 4 are removed. With 5 screens and afterIndex 1, the count drops to 0 and nothing is
        /// removed.
        /// </summary>
        public void RemoveScreensAfterIndex(int afterIndex)
        {
            if (afterIndex < _screens.Count - 1)
            {
                // Only remove screens that are actual config screens (not permanent screens like Review/Install/Complete)
                // Find screens to remove (between afterIndex and the permanent screens)
                int screensToRemove = _screens.Count - afterIndex - 1;
                
                // Only remove the config screens, not the permanent workflow screens
                // Don't remove the last 3 screens (Review, Install, Complete)
                screensToRemove = Math.Max(0, screensToRemove - 3);
                
                if (screensToRemove > 0)
                {
                    _screens.RemoveRange(afterIndex + 1, screensToRemove);
                }
            }
        }

        /// <summary>
        /// The scan keeps the last index of each screen type. If no ProjectSelectionScreen is
        /// found, its index stays -1, nothing is removed and insertion starts at index 0.
        /// </summary>
        public void ClearAndRebuildScreensAfterProjectSelection()
        {
            // Find the ProjectSelectionScreen index
            int projectSelectionIndex = -1;
            int reviewIndex = -1;
            
            for (int i = 0; i < _screens.Count; i++)
            {
                if (_screens[i] is ProjectSelectionScreen)
                {
                    projectSelectionIndex = i;
                }
                else if (_screens[i] is ReviewScreen)
                {
                    reviewIndex = i;
                }
            }
            
            // Remove all config screens between ProjectSelectionScreen and ReviewScreen
            if (projectSelectionIndex >= 0 && reviewIndex > projectSelectionIndex + 1)
            {
                // Example: selection at 1 and review at 4 removes the 2 screens at indices 2 and
                // 3.
                int screensToRemove = reviewIndex - projectSelectionIndex - 1;
                _screens.RemoveRange(projectSelectionIndex + 1, screensToRemove);
            }
            
            // Now insert config screens right after ProjectSelectionScreen (before ReviewScreen)
            var screensToInsert = new List<IWizardScreen>();
            // One screen per selected project, in list order. Installed projects get a
            // ModifyInstalledAppScreen whatever their id, and unknown ids add nothing. The screens
            // are new instances, so text in discarded pages is lost, though entries already saved
            // in ProjectConfigurations remain.
            foreach (var project in WizardData.SelectedProjects)
            {
                // Check if this is an already-installed app
                if (project.IsAlreadyInstalled)
                {
                    screensToInsert.Add(new ModifyInstalledAppScreen(project));
                    continue;
                }

                // Add new installation screen
                switch (project.ProjectId)
                {
                    // These ids must match what each config screen looks up in SelectedProjects;
                    // the uploader screen searches for "whodat-uploader".
                    case "whodat-addon":
                        screensToInsert.Add(new WhoDATAddonConfigScreen());
                        break;
                    case "whodat-uploader":
                        screensToInsert.Add(new WhoDATUploaderConfigScreen());
                        break;
                    case "whodash-dashboard":
                        screensToInsert.Add(new WhoDASHConfigScreen());
                        break;
                }
            }
            
            // Insert them right after ProjectSelectionScreen
            int insertIndex = projectSelectionIndex + 1;
            // These screens bypass AddScreen, so they are initialized here before insertion.
            foreach (var screen in screensToInsert)
            {
                screen.Initialize(this);
                _screens.Insert(insertIndex, screen);
                insertIndex++;
            }
        }

        /// <summary>
        /// Throws on an empty list; otherwise it shows index 0, which raises the first
        /// NavigationChanged.
        /// </summary>
        public void Start()
        {
            if (_screens.Count == 0)
            {
                throw new InvalidOperationException("No screens added to wizard");
            }

            NavigateToScreen(0);
        }

        /// <summary>
        /// On the last screen this raises WizardCompleted instead of moving. CanNavigateNext is not
        /// checked here, so callers must gate it.
        /// </summary>
        public void NavigateNext()
        {
            if (_currentScreenIndex < _screens.Count - 1)
            {
                NavigateToScreen(_currentScreenIndex + 1);
            }
            else
            {
                CompleteWizard();
            }
        }

        public void NavigateBack()
        {
            // Does nothing on the first screen.
            if (_currentScreenIndex > 0)
            {
                NavigateToScreen(_currentScreenIndex - 1);
            }
        }

        public bool CanNavigateNext()
        {
            // False before Start, when no screen is current.
            return _currentScreen?.CanNavigateNext() ?? false;
        }

        public bool CanNavigateBack()
        {
            return _currentScreenIndex > 0;
        }

        private void NavigateToScreen(int index)
        {
            // An out-of-range index is ignored silently, leaving the current screen in place.
            if (index < 0 || index >= _screens.Count)
                return;

            // Leave current screen
            if (_currentScreen != null)
            {
                // OnLeaving runs before the index changes, so the leaving screen saves into
                // WizardData before the next screen's OnEntering reads it.
                _currentScreen.OnLeaving();
                _currentScreen.HideScreen();
            }

            // Navigate to new screen
            _currentScreenIndex = index;
            _currentScreen = _screens[_currentScreenIndex];

            // Enter new screen
            _currentScreen.ShowScreen(_containerForm);
            // OnEntering runs after ShowScreen, on a visible screen. The event below computes
            // CanGoNext after OnEntering, so it reflects any defaults the screen just filled in.
            _currentScreen.OnEntering();

            // Raise the event
            NavigationChanged?.Invoke(this, new WizardNavigationEventArgs
            {
                CurrentStep = _currentScreenIndex + 1,
                TotalSteps = _screens.Count,
                CanGoBack = CanNavigateBack(),
                CanGoNext = CanNavigateNext(),
                IsLastScreen = _currentScreenIndex == _screens.Count - 1
            });
        }

        private void CompleteWizard()
        {
            WizardCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the same payload as NavigateToScreen without moving; screens call it when their
        /// input changes the Next state.
        /// </summary>
        public void UpdateNavigationState()
        {
            // Triggers navigation event to update UI
            NavigationChanged?.Invoke(this, new WizardNavigationEventArgs
            {
                CurrentStep = _currentScreenIndex + 1,
                TotalSteps = _screens.Count,
                CanGoBack = CanNavigateBack(),
                CanGoNext = CanNavigateNext(),
                IsLastScreen = _currentScreenIndex == _screens.Count - 1
            });
        }
    }

    public class WizardData
    {
        public List<ProjectSelection> SelectedProjects { get; } = new List<ProjectSelection>();
        public Dictionary<string, ProjectConfiguration> ProjectConfigurations { get; } = new Dictionary<string, ProjectConfiguration>();
    }

    public class ProjectSelection
    {
        public ProjectType Type { get; set; }
        public string ProjectId { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public bool IsAlreadyInstalled { get; set; } = false;
        public string? CurrentInstallPath { get; set; }
    }

    public class ProjectConfiguration
    {
        public string ProjectId { get; set; } = "";
        public string InstallPath { get; set; } = "";
        public bool CreateDesktopShortcut { get; set; }
        public bool CreateStartMenuShortcut { get; set; }
        public Dictionary<string, object> AdditionalSettings { get; } = new Dictionary<string, object>();
    }

    public class WizardNavigationEventArgs : EventArgs
    {
        public int CurrentStep { get; set; }
        public int TotalSteps { get; set; }
        public bool CanGoBack { get; set; }
        public bool CanGoNext { get; set; }
        public bool IsLastScreen { get; set; }
    }
}
