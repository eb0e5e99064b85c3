/*
 * Platform-specific purchase verification, each call expecting Init to have supplied the
 * configuration first. The iOS method returns nothing and takes no callback, so its result does
 * not come back through the call; the Android method reports through the callback it is given.
 */
using System;

namespace com.adjust.sdk.purchase
{
    public interface IAdjustPurchase
    {
        void Init(AdjustPurchase.Unity.ADJPConfig config);

        /// <summary>
        /// sceneName is optional and defaults to "AdjustPurchase".
        /// </summary>
        void VerifyPurchaseiOS(string receipt,
                               string transactionId,
                               string productId,
                               string sceneName = "AdjustPurchase");

        void VerifyPurchaseAndroid(string itemSku,
                                   string itemToken,
                                   string developerPayload,
                                   Action<ADJPVerificationInfo> verificationInfoCallback);
    }
}
