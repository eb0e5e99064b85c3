/*
 * Log levels, from Verbose (1) up to Suppress (7); 0 is unnamed, so an unset value holds no listed
 * level.
 */
namespace com.adjust.sdk
{
    public enum AdjustLogLevel : int { Verbose = 1,
                                       Debug   = 2,
                                       Info    = 3,
                                       Warn    = 4,
                                       Error   = 5,
                                       Assert  = 6,
                                       Suppress = 7 };
}
