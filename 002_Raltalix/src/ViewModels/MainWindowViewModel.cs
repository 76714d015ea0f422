/*
 * The main window's view model: the shell, plus what only the window shows around it.
 */
namespace Raltalix.ViewModels;

public partial class MainWindowViewModel : ShellViewModel;
