// Stands in for the ad service's front (no ad service is rebuilt): it logs each interstitial it
// would show. Built into the game beside src/.
using UnityEngine;

namespace ZaldaTix {
  public class MobileAdsManager : SingletonComponent<MobileAdsManager> {

    public void ShowInterstitialAd() {
      Debug.Log("Ad: interstitial shown");
    }

  }
}
