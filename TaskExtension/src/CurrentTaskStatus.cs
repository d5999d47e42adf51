/*
 * Task outcome codes with explicit, non-consecutive numbers, so casting other integers gives
 * unnamed values.
 */
namespace TaskExtension
{
    public enum CurrentTaskStatus
    {
        Failed = 3,
        Success = 2,
        Partial = 5,
        Canceled = 8
    }
}
