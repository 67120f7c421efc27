/*
 * Loads a Google Mobile Ads banner, an interstitial and a rewarded video at Awake, using the
 * Android unit ids. After the interstitial closes, a new one is built at once; after a failed
 * load, it retries once the network is reachable, checking every 30 seconds. The rewarded video
 * reloads after it closes, or after a failure on 10-second checks. Each reward adds one coin,
 * saves, refreshes the coin text and shows GetCoinWindow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class admob : MonoBehaviour
{
  //広告ID入力
  public string Android_Banner;
  public string Android_Interstitial;
  public string ios_Banner;
  public string ios_Interstitial;
  public string ios_Reward;
  public string Android_Reward;

  InterstitialAd interstitial;    //広告を入れる容器
  AdRequest request;  //リクエスト準備
  RewardBasedVideoAd rewardBasedVideo;

  bool is_close_interstitial = false; //広告を閉じたか

  public GameManager game_manager;  //ゲームマネージャー参照

  //バナーサイズ
  BannerView bannerView = null;

  /// <summary>
  /// RewardBasedVideoAd.Instance is a shared singleton, so its handlers are attached only once.
  /// Attaching them on every reload would fire the reward more than once.
  /// </summary>
  bool rewardBasedEventHandlersSet = false;

  bool is_reload = false;

  //コイン関係
  public GameObject GetCoinWindow;

  // Use this for initialization
  void Awake()
  {
    RequestInterstitial();
    RequestBanner();
    RequestRewardBasedVideo();
  }

  void Start()
  {
  
  }

  /*=========================*/
  /*-------バナー広告---------*/
  /*=========================*/
  public void RequestBanner()
  {
    string adUnitId = Android_Banner;
    // 第1引数     広告ユニットID　　　　　　　第2引数　サイズ　　　　　　　　 第3引数　バナー広告が表示される画面上での位置
    bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);

    // This local request hides the field of the same name.
    AdRequest request = new AdRequest.Builder().Build();

    bannerView.LoadAd(request);
  }

  public void bannerHide()
  {
    bannerView.Hide();
  }

  public void bannerShow()
  {
    bannerView.Show();
  }

  /*------------------------*/
  /*-------強制広告---------*/
  /*------------------------*/
  public void RequestInterstitial()
  {
    string adUnitId = Android_Interstitial;

    //広告が閉じた(リロードする)
    if (is_close_interstitial)
    {
      interstitial.Destroy();
    }

    interstitial = new InterstitialAd(adUnitId);
    //リクエスト準備
    request = new AdRequest.Builder().Build();
    interstitial.LoadAd(request);
    // The handlers are attached to each new InterstitialAd, because the previous instance is
    // discarded.
    interstitial.OnAdClosed += HandleAdClosed;
    interstitial.OnAdFailedToLoad += HandleAdReLoad;

    is_close_interstitial = false;
  }

  private void HandleAdClosed(object sender, EventArgs e)
  {
    is_close_interstitial = true;
    RequestInterstitial();
  }

  private void HandleAdReLoad(object sender, EventArgs e)
  {
    // Setting the flag makes the retried request destroy the failed instance.
    is_close_interstitial = true;
    StartCoroutine(_waitConnect());
  }

  IEnumerator _waitConnect()
  {
    // The loop exits only once reachability is no longer NotReachable, which only shows that a
    // network route exists.
    while (true)
    {
      //30秒ごとにチェック
      yield return new WaitForSeconds(30.0f);

      //通信成功
      if (Application.internetReachability != NetworkReachability.NotReachable)
      {
        RequestInterstitial();
        break;
      }
    }
  }

  public void interstitialShow()
  {
    // If no ad is loaded yet, the call does nothing.
    if (interstitial.IsLoaded())
    {
      interstitial.Show();
    }
  }


  /*====================*/
  /*-------動画---------*/
  /*====================*/
  private void RequestRewardBasedVideo()
  {
    string adUnitId = Android_Reward;

    rewardBasedVideo = RewardBasedVideoAd.Instance;
    AdRequest request;

    request = new AdRequest.Builder().Build();

    rewardBasedVideo.LoadAd(request, adUnitId);
    if (!rewardBasedEventHandlersSet)
    {

      rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
      rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoRewardedClosed;
      rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoRewardedFailed;
      rewardBasedEventHandlersSet = true;
    }
  }

  public void pushAds()
  {
    if (rewardBasedVideo.IsLoaded())
    {
      rewardBasedVideo.Show();
    }
  }

  IEnumerator getCoin()
  {
    // After the frame ends, this grants one coin. It then waits until no video is loaded or
    // is_reload is set, and requests a new video.
    yield return new WaitForEndOfFrame();

    GameData.coin += 1;
    game_manager.saveData();
    game_manager.changeCoinText();
    GetCoinWindow.SetActive(true);

    //リロードしたか
    while (true)
    {
      //リロードが失敗orされていたらループ抜ける
      if (!rewardBasedVideo.IsLoaded() || is_reload)
      {
        break;
      }
      yield return new WaitForEndOfFrame();
    }
    RequestRewardBasedVideo();
  }

  //リワードがリロードされているか
  public bool checkRewardAds()
  {
    return rewardBasedVideo.IsLoaded();
  }

  public void HandleRewardBasedVideoRewarded(object sender, Reward args)
  {
    GameData.coin += 1;
    game_manager.saveData();
    game_manager.changeCoinText();
    GetCoinWindow.SetActive(true);
  }

  public void HandleRewardBasedVideoRewardedClosed(object sender, EventArgs args)
  {
    // is_reload lets the wait in getCoin stop.
    is_reload = true;
    RequestRewardBasedVideo();
  }

  public void HandleRewardBasedVideoRewardedFailed(object sender, AdFailedToLoadEventArgs args)
  {
    // Retries the rewarded load, checking connectivity every 10 seconds.
    StartCoroutine(_waitConnectReward());
  }

  IEnumerator _waitConnectReward()
  {
    while (true)
    {
      //10秒ごとにチェック
      yield return new WaitForSeconds(10.0f);

      //通信成功
      if (Application.internetReachability != NetworkReachability.NotReachable)
      {
        RequestRewardBasedVideo();
        break;
      }
    }
  }
}
