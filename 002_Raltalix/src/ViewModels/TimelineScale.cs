/*
 * How much time one stretch of the timeline shows: days, weeks or months.
 */
namespace Raltalix.ViewModels;

public enum TimelineScale { Days, Weeks, Months }
