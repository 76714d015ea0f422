/*
 * Due-date filters for search and day buckets for the my-day view.
 */
namespace Raltalix.Core.Services;

public enum DueFilter { Overdue, Today, Next7Days, NoDate }

public enum MyDayBucket { Overdue, Today, Tomorrow, NextDays }
