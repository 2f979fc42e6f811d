/*
 * Turns a win into a count-up time: 1 s plus 1 s per 10000, clamped to 1–5 s (25000 gives 3.5).
 */
namespace RocketFootball.Data
{
    public static class FootballCfg
    {
        public const float TimeCounterMin = 1f;
        public const float TimeCounterMax = 5f;
        public const float TimeCounterPerCent = 1f / 10000;

        public static float GetTimeCounterFromValue(long win)
        {
            return Math.Clamp(TimeCounterMin + win * TimeCounterPerCent, TimeCounterMin, TimeCounterMax);
        }
    }
}
