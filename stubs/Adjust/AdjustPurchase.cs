// Stand-in for the Adjust purchase-verification SDK: the types its callers name; nothing is verified here.
// Uses ADJPVerificationState from the game tree (008/src/com/adjust), so it compiles with the game.
namespace com.adjust.sdk.purchase
{
    /// <summary>The outcome of a verification; null when the SDK gave no state.</summary>
    public class ADJPVerificationInfo
    {
        public ADJPVerificationState? VerificationState { get; internal set; }
    }
}

namespace AdjustPurchase.Unity
{
    /// <summary>Named by IAdjustPurchase.Init; nothing builds one in the game.</summary>
    public class ADJPConfig
    {
    }
}
