/*
 * Tracks a 14-day trial with a per-day cap on completed orders, keeping its state in a TrialInfo
 * record loaded and saved through SettingsRepository. GetStatus fills in a first-run date on first
 * use, resets the daily counter on a new UTC day, and reports the days and orders left.
 * RegisterCompletedOrder increments the counter. Dates are compared as UTC yyyy-MM-dd strings.
 */
using System;
using ZallaNia.Data;
using ZallaNia.Models;

namespace ZallaNia.Infrastructure.Licensing
{
    public sealed class TrialService
    {
        public const int TrialPeriodDays = 14;

        private readonly SettingsRepository _settingsRepository;

        public TrialService(SettingsRepository settingsRepository)
        {
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// Example: a first run 3 days ago gives daysUsed 3 and 11 days left, and on day 14
        /// IsExpired becomes true. With a limit of 20 and 7 orders today, 13 remain.
        /// CanCompleteOrders needs both an unexpired trial and at least one order left. A future
        /// first-run date is clamped to 0 days used.
        /// </summary>
        public TrialStatus GetStatus()
        {
            var nowUtc = DateTime.UtcNow.Date;
            var trialInfo = _settingsRepository.GetTrialInfo();
            var firstRunUtc = EnsureFirstRun(trialInfo, nowUtc);

            // On a first run EnsureFirstRun has already stamped today's date, so this branch does
            // nothing; otherwise it zeroes the count on the first call of a new day.
            if (trialInfo.DailyCounterDateUtc != nowUtc.ToString("yyyy-MM-dd"))
            {
                trialInfo.DailyCounterDateUtc = nowUtc.ToString("yyyy-MM-dd");
                trialInfo.DailyCompletedOrderCount = 0;
                _settingsRepository.SaveTrialInfo(trialInfo);
            }

            var daysUsed = Math.Max((nowUtc - firstRunUtc).Days, 0);
            var remainingDays = Math.Max(TrialPeriodDays - daysUsed, 0);
            var dailyOrderLimit = _settingsRepository.GetTrialDailyLimit();
            var remainingOrdersToday = Math.Max(dailyOrderLimit - trialInfo.DailyCompletedOrderCount, 0);
            var isExpired = daysUsed >= TrialPeriodDays;

            return new TrialStatus
            {
                FirstRunDateUtc = firstRunUtc,
                RemainingDays = remainingDays,
                DailyOrderLimit = dailyOrderLimit,
                RemainingOrdersToday = remainingOrdersToday,
                IsExpired = isExpired,
                CanCompleteOrders = !isExpired && remainingOrdersToday > 0,
                StatusMessage = isExpired
                    ? "Trial expired. Load a license key to continue."
                    : $"Trial mode active: {remainingDays} day(s) left, {remainingOrdersToday} order(s) left today."
            };
        }

        /// <summary>
        /// Checks neither expiry nor the daily limit; it only resets the counter on a date change
        /// and then adds one.
        /// </summary>
        public void RegisterCompletedOrder()
        {
            var trialInfo = _settingsRepository.GetTrialInfo();
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (trialInfo.DailyCounterDateUtc != today)
            {
                trialInfo.DailyCounterDateUtc = today;
                trialInfo.DailyCompletedOrderCount = 0;
            }

            trialInfo.DailyCompletedOrderCount += 1;
            trialInfo.LastShownUtc = DateTime.UtcNow.ToString("O");
            _settingsRepository.SaveTrialInfo(trialInfo);
        }

        private DateTime EnsureFirstRun(TrialInfo trialInfo, DateTime nowUtc)
        {
            // A parseable FirstRunUtc is kept. Empty or unparseable text counts as a first run and
            // is overwritten with today's date.
            if (DateTime.TryParse(trialInfo.FirstRunUtc, out var existing))
            {
                return existing.Date;
            }

            trialInfo.FirstRunUtc = nowUtc.ToString("yyyy-MM-dd");
            trialInfo.DailyCounterDateUtc = nowUtc.ToString("yyyy-MM-dd");
            trialInfo.DailyCompletedOrderCount = 0;
            _settingsRepository.SaveTrialInfo(trialInfo);
            return nowUtc;
        }
    }
}
