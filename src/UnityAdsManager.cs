/*
 * Plays a rewarded video and runs the caller's reward action once, when the video finishes. If no
 * ad is ready, it initializes the ads service, shows the loading indicator, and polls until an ad
 * is ready or the wait runs out, then retries or shows a dialog. onPress blocks repeated taps only
 * while that wait is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsManager : MonoBehaviour
{
    public Action action;
    private bool onPress;

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start()
    {
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
    }

    /// <summary>
    /// UnityAdsを使用して動画広告を再生
    /// </summary>
    public void ShowRewardedAd()
    {
        if (onPress)
        {
            return;
        }
        onPress = true;

        if (Advertisement.IsReady())
        {
            var options = new ShowOptions
            {
                resultCallback = HandleShowResult
            };
            Advertisement.Show(string.Empty, options);
            // Cleared right after Show, so the guard does not block input during playback.
            onPress = false;
        }
        else
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
            GameController.Instance.setNowLoadingObject(true);
            StartCoroutine(waitInitialize());
        }
    }

    private IEnumerator waitInitialize()
    {
        // Each step waits about one frame, so 300 steps is roughly 5 seconds at 60 fps.
        int maxWait = 300;
        while (!Advertisement.IsReady() && 0 < maxWait)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            maxWait--;
        }
        // Cleared before the retry so that the ShowRewardedAd call below passes its own guard.
        onPress = false;
        GameController.Instance.setNowLoadingObject(false);

        if (!Advertisement.IsReady())
        {
            Instantiate(Resources.Load("UIDialog"));
            StateDialog.Instance.message.text =
                "動画の初期化に失敗しました" +
                "\n\n" +
                "時間をあけてお試しください";
        }
        else
        {
            // The ad is ready at this point, so the retry goes straight to Show.
            ShowRewardedAd();
        }
    }

    /// <summary>
    /// 動画広告のハンドル処理
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Skipped:
                // A skipped video pays nothing: the reward action runs only for a finished one.
                break;
            case ShowResult.Finished:
                if (action != null)
                {
                    action();
                    action = null;
                }
                break;
            case ShowResult.Failed:
                Instantiate(Resources.Load("UIDialog"));
                StateDialog.Instance.message.text =
                    "再生に失敗したよ" +
                    "\n\n" +
                    "もう一度試してね";
                break;
        }
    }
}
