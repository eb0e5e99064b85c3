/*
 * Build environment; Sandbox is 0 and Production 1.
 */
namespace com.adjust.sdk
{
    public enum AdjustEnvironment : int { Sandbox, Production };
}
