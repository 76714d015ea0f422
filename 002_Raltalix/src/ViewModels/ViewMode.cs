/*
 * The ways the main screen shows the selected board's tasks.
 */
namespace Raltalix.ViewModels;

public enum ViewMode { Kanban, List, Calendar, Timeline, Dashboard }
