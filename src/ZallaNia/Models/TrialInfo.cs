/*
 * Stored trial state: first-run time, a dated daily order counter and last-shown time, all as
 * strings.
 */
namespace ZallaNia.Models
{
 public sealed class TrialInfo { public int TrialInfoId { get; set; } public string FirstRunUtc { get; set; } public string DailyCounterDateUtc { get; set; } public int DailyCompletedOrderCount { get; set; } public string LastShownUtc { get; set; } }
}
