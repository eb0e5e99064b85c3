/*
 * Holds one in-app purchase product. Inspector fields describe its id, price, contents and shop
 * appearance, while store state (whether the native store lists it, and its localized price) is
 * set only at runtime and is not serialized. Price returns the localized price once one is set,
 * and the Inspector dollar price before that.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;

namespace Economy.IAPResources {
    [Serializable]
    public class IAPBundle {
        [SerializeField] private string productId;
        [SerializeField] private BundleType bundleType;
        [SerializeField] private bool enabled;
        [SerializeField] private int priority;
        [SerializeField] private string dollarPrice;
        [SerializeField] private IAPBundleTag tag;
        [SerializeField] private ProductType type;
        [SerializeField] private List<IAPBundleItem> contents;
        [SerializeField] private IAPBundleUI ui;

        /// <summary>
        /// These are not serialized; they stay false and null until set through
        /// PresentOnNativeStore and Price.
        /// </summary>
        private bool presentOnNativeStore;
        private string localizedPrice;

        public bool IsEnabled {
            get => enabled;
            set => enabled = value;
        }

        public bool PresentOnNativeStore {
            get => presentOnNativeStore;
            set => presentOnNativeStore = value;
        }

        public string ProductId => productId;
        public BundleType BundleInfo => bundleType;
        public int Priority => priority;
        public ProductType ProductType => type;

        public string Price {
            // Setting null or an empty string makes the getter fall back to dollarPrice again.
            get => !string.IsNullOrEmpty(localizedPrice) ? localizedPrice : dollarPrice;
            set => localizedPrice = value;
        }

        /// <summary>
        /// This is set independently of Price; nothing here keeps the two in step.
        /// </summary>
        public decimal LocalisedPriceInDecimal { get; set; }

        public string DollarPrice => dollarPrice;
        public IAPBundleTag Tag => tag;
        public List<IAPBundleItem> Contents => contents;

        public IAPBundleUI UiConfig => ui;

        public enum BundleType {
            PowerUp,
            Special
        }

        public enum IAPBundleItemType {
            PowerUpUndo,
            PowerUpShuffle,
            PowerUpWand
        }

        public enum IAPBundleTag {
            Standard,
            Special
        }


        [Serializable]
        public class IAPBundleItem {
            /// <summary>
            /// One thing the purchase grants: which power-up and how many.
            /// </summary>
            public IAPBundleItemType item;
            public int quantity;
        }

        /// <summary>
        /// Display settings for the bundle's shop entry, filled in through the Inspector.
        /// </summary>
        [Serializable]
        public class IAPBundleUI {
            public Sprite bundleIcon;
            public int bundleUIViewController;

            public bool showTitle;
            public string packageTitle;
            public Gradient headerGradientColor;

            /// <summary>
            /// The strike-through and discount fields only carry Inspector values; nothing in this
            /// class reads them.
            /// </summary>
            public int strikeThroughQty;
            public DiscountType discountType;
            public string discountValue;
            public Gradient discountTagGradient;
            public DiscountTag discountTag;

            public string bannerDescription;
            public Gradient bannerTagGradient;
        }

        public enum DiscountType {
            None,
            Discounted
        }

        public enum DiscountTag {
            None,
            BestValue,
            MostPopular
        }
    }
}
