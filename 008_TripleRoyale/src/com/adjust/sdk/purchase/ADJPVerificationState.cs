/*
 * Purchase verification results; Passed is 0, so an unset value reads as Passed.
 */
namespace com.adjust.sdk.purchase
{
    public enum ADJPVerificationState
    {
        ADJPVerificationStatePassed      = 0,
        ADJPVerificationStateFailed      = 1,
        ADJPVerificationStateUnknown     = 2,
        ADJPVerificationStateNotVerified = 3
    }
}
