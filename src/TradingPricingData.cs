/*
 * Serializable pricing records: a min/max/target price struct, per-good favourite data that joins
 * stats, pricing, a wanted factor and a buying flag, and a pairing of a town with its buy price
 * info.
 */
using System;

[Serializable]
 public struct TradingPricingData {
        public float MinPrice, MaxPrice, TargetPrice;
        /// <summary>
        /// Sets all three prices together and stores them as given, with no ordering or clamping.
        /// </summary>
        public void SetPricingData(float min_, float max_, float target_) {
            MinPrice = min_;
            MaxPrice = max_;
            TargetPrice = target_;
        }

    }

 [Serializable]
    public class FavouriteGoodsData {
        public goodId GoodId;
        public goodCategory category;
        public goodQuality quality;	
        /// <summary>
        /// A new entry starts with a count of zero and is not buying.
        /// </summary>
        public int count = 0;
        public GoodStatisticData statsData;
        public TradingPricingData PriceData;
        public float wantedFactor;
        public bool isBuying = false;
    }
    [Serializable]
    class TownGoodPricingData : SerializableNoMonoBehaviour {
        public Town Town;
        public PriceInfoBuy PriceInfo;
        /// <summary>
        /// Leaves both Town and PriceInfo null.
        /// </summary>
        public TownGoodPricingData() { }
        public TownGoodPricingData(Town town_, PriceInfoBuy priceInfo_){
            Town = town_;
            PriceInfo = priceInfo_;
        }
    }
