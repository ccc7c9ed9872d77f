using System;

namespace LORLETIA.ProjectAssistant.Domain.Services
{
    // Regras da licenca do ProjectAssistant: validade maxima de 6 meses (refletida em valid_until)
    // e aviso antecipado de vencimento nos ultimos 15 dias. Pura e testavel.
    public static class LicensePolicy
    {
        public const int MaxValidityMonths = 6;
        public const int ExpiryWarningDays = 15;
        public const int ClockToleranceDays = 2; // desvio tolerado entre registros do last-seen

        public static DateTime GetMaxValidUntil(DateTime issuedOn)
        {
            // AddMonths clamps to the month's last day: day 31 plus 6 months can land on day 30,
            // or 28/29 in February.
            return issuedOn.Date.AddMonths(MaxValidityMonths);
        }

        public static bool IsClockTurnedBack(DateTime lastSeenOn, DateTime today)
        {
            // With a tolerance of 2, if day 10 was last seen, day 8 still passes and day 7 counts
            // as turned back.
            return today.Date < lastSeenOn.Date.AddDays(-ClockToleranceDays);
        }

        public static int GetDaysLeft(DateTime validUntil, DateTime today)
        {
            // Whole days only; times of day are dropped before subtracting.
            return (validUntil.Date - today.Date).Days;
        }

        public static bool ShouldWarnAboutExpiry(DateTime validUntil, DateTime today)
        {
            int daysLeft = GetDaysLeft(validUntil, today);
            // 0 to 15 inclusive, so warnings can appear on 16 consecutive days.
            return daysLeft >= 0 && daysLeft <= ExpiryWarningDays;
        }
    }
}
