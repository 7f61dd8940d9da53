using System;
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class AdmobManager : SingletonMonoBehaviour<AdmobManager> {

    private RewardBasedVideoAd bannerView;
    public Action FinishAction;
    public Action SkipAction;
    public Action FailedAction;
    private bool isShow = false;

    public void Awake()
    {
        // A duplicate removes its whole GameObject, so handlers are registered and ads requested
        // only by the singleton instance.
        if (this != SingletonMonoBehaviour<AdmobManager>.Instance)
        {
            Destroy(this.gameObject);
            return;
        }
    }

    // Use this for initialization
    void Start () {
        requestAdmob();
    }

    void requestAdmob(){

        // Get singleton reward based video ad reference.
        this.bannerView = RewardBasedVideoAd.Instance;

        // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
        this.bannerView.OnAdLoaded += this.HandleOnAdLoaded;
        this.bannerView.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
        this.bannerView.OnAdClosed += this.HandleRewardBasedVideoRewardedClosed;
        this.bannerView.OnAdFailedToLoad += this.HandleRewardBasedVideoRewardedFailed;
        loadRewardAd();
    }

    private void loadRewardAd(){
        string adUnitId = "ca-app-pub-0000000000000000/0000000000";
        string testDeviceId = "TEST_DEVICE_ID";
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder()
        .AddTestDevice(testDeviceId)
        .Build();
        // Load the rewarded video ad with the request.
        this.bannerView.LoadAd(request, adUnitId);
    }

    void OnDestroy(){
        // The ad outlives this manager (a reload of the scene makes a new one), so its handlers go with it.
        RewardBasedVideoAd.Instance.OnAdLoaded -= this.HandleOnAdLoaded;
        RewardBasedVideoAd.Instance.OnAdRewarded -= this.HandleRewardBasedVideoRewarded;
        RewardBasedVideoAd.Instance.OnAdClosed -= this.HandleRewardBasedVideoRewardedClosed;
        RewardBasedVideoAd.Instance.OnAdFailedToLoad -= this.HandleRewardBasedVideoRewardedFailed;
    }

    public void HandleOnAdLoaded(object sender, EventArgs args){
        Debug.LogError("aaaaaaaaaaaaaaaaaaaaaaopen");
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args){
        // Clearing isShow here keeps a later close from also reporting a skip.
        this.isShow = false;
        // FinishAction must be assigned before a reward arrives, since it is called without a null
        // check.
        FinishAction();
    }

    public void HandleRewardBasedVideoRewardedClosed(object sender, EventArgs args){
        if(isShow){
            // ここが広告を見ないで閉じられたとき
            this.isShow = false;
            // SkipAction is called only when a shown ad closes before any reward.
            SkipAction();
        }
        // Load the next rewarded video ad once this one is closed.
        loadRewardAd();
    }

    public void HandleRewardBasedVideoRewardedFailed(object sender, AdFailedToLoadEventArgs args)
    {
        // FailedAction must be assigned before the load result arrives.
        FailedAction();
    }

    public bool IsLoaded(){
        return this.bannerView.IsLoaded();
    }

    public void Show(){
        // The flag is set before Show so the close and reward handlers can see it.
        this.isShow = true;
        this.bannerView.Show();
    }
}
