/*
 * Runs as a single scene-wide loader that fetches master data from the server and asset bundles
 * for atlases, textures and music. Update drives two state machines each frame.
 * assetDownloadSubState walks the master data flow: version request, then master data, then
 * Finish. queueSubState lets at most one bundle coroutine run at a time. Public Set methods answer
 * at once from an in-memory cache or enqueue a request; Update starts the head of the atlas queue
 * first, then music, then textures, and each coroutine dequeues its entry and restores Wait when
 * done.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Garveto {

/// <summary>
/// Nothing in this class moves assetDownloadSubState from Wait to MasterDataVersionDownload, so
/// that step has to come from outside through the public field.
/// </summary>
public class AssetDownload : SingletonMonoBehaviour<AssetDownload> {

  /// <summary>
  /// Current step of the master data flow; Update reads it every frame and the coroutines and
  /// timeout move it on.
  /// </summary>
  public AssetDownloadSubState assetDownloadSubState;
  /// <summary>
  /// Wait lets Update start the next queued download; Execute blocks further starts until the
  /// running coroutine sets Wait again.
  /// </summary>
  public QueueSubState queueSubState;
  /// <summary>
  /// The head entry stays queued while its coroutine runs and is dequeued only when the coroutine
  /// ends, so Peek in Update sees the job in flight or next.
  /// </summary>
  public Queue<QueueModel> queue = new Queue<QueueModel>();
  public Queue<MusicQueueModel> musicQueue = new Queue<MusicQueueModel>();
  public Queue<TextureQueueModel> textureQueue = new Queue<TextureQueueModel>();
  string BundleURL;
  string ManifestURL;
  int masterDataVersion;
  AssetBundleManifest manifest;
  /// <summary>
  /// Keyed by asset file name (for example big_12.prefab), so a later request for the same file
  /// skips the queue.
  /// </summary>
  Dictionary<string, UIAtlas> atlasList;
  Dictionary<string, Texture> textureList;
  Dictionary<string, AudioClip> musicList;
  /// <summary>
  /// Names of clips loaded from Resources instead of bundles; filled once in Start.
  /// </summary>
  List<string> inResourcesMusicList;
  AudioClip resourcesMusic;
  /// <summary>
  /// Set only by LoadQuestMusic, so they stay null until it is called.
  /// </summary>
  AudioClip questMusic;
  AudioClip questBossMusic;
  /// <summary>
  /// One-shot guards so Update starts each master data coroutine once per entry into its state;
  /// ResetStatus re-arms both.
  /// </summary>
  bool masterDataVersionDownloadFlag = true;
  bool masterDataDownloadFlag = true;
  /// <summary>
  /// Seconds spent in the active download states, accumulated by checkTimeOut; 1800 means the retry
  /// dialog appears after 30 minutes without reaching Finish.
  /// </summary>
  float time;
  float timeOut = 1800.0f;

  /// <summary>
  /// Destroy(this) removes only this component from a second instance, so just the registered
  /// singleton runs Update.
  /// </summary>
  public void Awake() {
    if (this != SingletonMonoBehaviour<AssetDownload>.Instance) {
      Destroy(this);
      return;
    }
  }

  /// <summary>
  /// The caches are null until Start runs, which is why Update and the Set methods test them for
  /// null.
  /// </summary>
  void Start() {
    assetDownloadSubState = AssetDownloadSubState.Wait;
    queueSubState = QueueSubState.Wait;
    masterDataVersionDownloadFlag = true;
    masterDataDownloadFlag = true;
    atlasList = new Dictionary<string, UIAtlas>();
    textureList = new Dictionary<string, Texture>();
    musicList = new Dictionary<string, AudioClip>();
    setURL();

    setInResourcesMusicList();

    time = 0.0f;
  }

  void Update() {
    switch (assetDownloadSubState) {
      case AssetDownloadSubState.Wait:
        // Zeroing here means the timeout only counts time spent in the two download states.
        time = 0.0f;
        break;
      case AssetDownloadSubState.MasterDataVersionDownload:
        SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
        checkTimeOut();
        // Without the flag a new coroutine would start every frame; the state only changes once
        // getMasterDataVersion succeeds.
        if (masterDataVersionDownloadFlag) {
          masterDataVersionDownloadFlag = false;
          StartCoroutine(getMasterDataVersion());
        }
        break;
      case AssetDownloadSubState.MasterDataDownload:
        checkTimeOut();
        if (masterDataDownloadFlag) {
          masterDataDownloadFlag = false;
          // Downloads when the server version is newer than the stored one, or when the stored app
          // version string differs from the literal. Example: server 6, local 5 downloads; server
          // 5, local 5 with a matching version string goes straight to Finish.
          int masterDataLocalVersion = SingletonMonoBehaviour<LocalData>.Instance.GetMasterDataVersion();
          if (masterDataVersion <= masterDataLocalVersion) {
            if ("0.7.1" != SingletonMonoBehaviour<LocalData>.Instance.GetVersion()) {
              StartCoroutine(GetMasterData());
            }
            else {
              assetDownloadSubState = AssetDownloadSubState.Finish;
            }
          }
          else {
            StartCoroutine(GetMasterData());
          }
        }
        break;
      case AssetDownloadSubState.Finish:

        // The state stays Finish after this block, so it runs every frame. On the title screen
        // only the gauge is reset; elsewhere ResetStatus(false) zeroes the timer and re-arms the
        // flags but keeps the state.
        SingletonMonoBehaviour<StateNowLoading>.Instance.LoadingText = "ろーでぃんぐ";

        if (SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Title) {
          SingletonMonoBehaviour<StateNowLoading>.Instance.InitializeGauge();
        }
        else {
          ResetStatus(false);
        }
        break;
      default:
        break;
    }

    // Priority is atlas queue, then music, then textures. A lower queue starts only when every
    // higher one is empty.
    switch (queueSubState) {
      case QueueSubState.Wait:
        if (queue.Count > 0) {
          // The head can already be cached when the same file was enqueued twice before its first
          // load finished. That entry is answered from the cache and dropped without a download.
          if (atlasList != null) {
            if (atlasList.ContainsKey(queue.Peek().fileName)) {
              if (queue.Peek().callback != null) {
                queue.Peek().callback(atlasList[queue.Peek().fileName]);
              }
              queue.Dequeue();

              // Hides the loading overlay once the atlas queue empties, as DownloadAndCache does
              // after a real load.
              if (queue.Count == 0) {
                FadeManager.Instance.earth.color = new Color(1, 1, 1, 0);
                FadeManager.Instance.loadingLabel.color = new Color(1, 1, 1, 0);
                FadeManager.Instance.fadeObjects.SetActive(false);
              }

              // Leaving Update here means at most one cached head is resolved per frame; the next
              // head is examined on the following frame.
              return;
            }
          }
          // The entry is not dequeued here; the coroutine removes it when it finishes.
          StartCoroutine(DownloadAndCache(queue.Peek().bundleName, queue.Peek().fileName, queue.Peek().callback));
          queueSubState = QueueSubState.Execute;
        }
        else if (musicQueue.Count > 0) {
          StartCoroutine(DownloadAndCacheMusic(musicQueue.Peek().fileName, musicQueue.Peek().callback));
          queueSubState = QueueSubState.Execute;
        }
        else if (textureQueue.Count > 0) {
          StartCoroutine(DownloadAndCacheBanner(textureQueue.Peek().bundleName, textureQueue.Peek().fileName, textureQueue.Peek().callback));
          queueSubState = QueueSubState.Execute;
        }
        break;
      case QueueSubState.Execute:
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// SetMusic compares these names exactly, so a file name must match in case and spelling to be
  /// read from Resources/Music.
  /// </summary>
  void setInResourcesMusicList() {
    inResourcesMusicList = new List<string>();
    inResourcesMusicList.Add("title");
    inResourcesMusicList.Add("magic");
    inResourcesMusicList.Add("onkai1");
    inResourcesMusicList.Add("onkai2");
    inResourcesMusicList.Add("onkai3");
    inResourcesMusicList.Add("onkai4");
    inResourcesMusicList.Add("onkai5");
    inResourcesMusicList.Add("onkai6");
    inResourcesMusicList.Add("onkai7");
    inResourcesMusicList.Add("onkai8");
    inResourcesMusicList.Add("onkai9");
    inResourcesMusicList.Add("onkai10");
    inResourcesMusicList.Add("onkai11");
    inResourcesMusicList.Add("onkai12");
    inResourcesMusicList.Add("onkai13");
    inResourcesMusicList.Add("onkai14");
    inResourcesMusicList.Add("set_number");
    inResourcesMusicList.Add("quest_attack");
    inResourcesMusicList.Add("quest_voice_ready_start");
    inResourcesMusicList.Add("quest_voice_end");
    inResourcesMusicList.Add("quest_voice_good");
    inResourcesMusicList.Add("quest_voice_excellent");
    inResourcesMusicList.Add("quest_voice_time_up");
    inResourcesMusicList.Add("quest");
    inResourcesMusicList.Add("quest_boss");
    inResourcesMusicList.Add("decide");
    inResourcesMusicList.Add("popup_start");
    inResourcesMusicList.Add("popup_end");
  }

  /// <summary>
  /// Called every frame from both active states. Past the limit the state returns to Wait, which
  /// stops further checks and zeroes time on the next frame. The dialog callback calls
  /// ResetStatus(true) so a later attempt can start the coroutines again.
  /// </summary>
  void checkTimeOut() {
    time += Time.deltaTime;
    if (time > timeOut) {
      assetDownloadSubState = AssetDownloadSubState.Wait;
      Instantiate(Resources.Load("UIDialog"));
      SingletonMonoBehaviour<StateDialog>.Instance.message.text = "通信環境を整えて\nもう一度試してね";
      SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
        ResetStatus(true);
      };
    }
  }

  /// <summary>
  /// true sends the flow back to Wait for a fresh start; false keeps the current state, as the
  /// Finish branch needs. In both cases the timer is zeroed and the two one-shot flags are
  /// re-armed.
  /// </summary>
  public void ResetStatus(bool sub_state_flag = true) {
    if (SingletonMonoBehaviour<StateNowLoading>.Instance != null) {
      SingletonMonoBehaviour<StateNowLoading>.Instance.InitializeGauge();
      SingletonMonoBehaviour<StateNowLoading>.Instance.LoadingText = "ろーでぃんぐ";
    }
    time = 0.0f;
    if (sub_state_flag) {
      assetDownloadSubState = AssetDownloadSubState.Wait;
    }
    if (SingletonMonoBehaviour<State>.Instance.CurrentState == State.GameState.Title) {
      SingletonMonoBehaviour<StateTitle>.Instance.isPressed = false;
    }
    masterDataVersionDownloadFlag = true;
    masterDataDownloadFlag = true;
  }

  /// <summary>
  /// Posts the common form to the endpoint and expects the server master data version as the body,
  /// updating the gauge while waiting. An SSL handshake error starts a new copy of this coroutine
  /// and ends this one. Other errors show the retry dialog and leave the state unchanged; only the
  /// dialog's ResetStatus re-arms the flag.
  /// </summary>
  IEnumerator getMasterDataVersion() {
    SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(0.0f);
    SingletonMonoBehaviour<StateNowLoading>.Instance.LoadingText = "データ取得中";

    WWWForm form = SingletonMonoBehaviour<Model>.Instance.getCommonWWWForm("master_data_version");

    WWW www = new WWW("https://assets.example/lm/end_point.php", form);

    while (!www.isDone) {
      SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(www.progress);
      yield return null;
    }
    yield return www;

    if (!string.IsNullOrEmpty(www.error)) {
      Debug.LogError(www.error);
      if (www.error.Contains("SSLHandshakeException")) {
        StartCoroutine(getMasterDataVersion());
      }
      else {
        Instantiate(Resources.Load("UIDialog"));
        SingletonMonoBehaviour<StateDialog>.Instance.message.text = "通信環境を整えて\nもう一度試してね";
        SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
          ResetStatus(true);
        };
      }
      yield break;
    }

    SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(1);

    // The response body must be a plain integer. Anything else shows the retry dialog.
    int parsedVersion;
    if (!int.TryParse(www.text, out parsedVersion)) {
      Debug.LogError(www.text);
      Instantiate(Resources.Load("UIDialog"));
      SingletonMonoBehaviour<StateDialog>.Instance.message.text = "通信環境を整えて\nもう一度試してね";
      SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
        ResetStatus(true);
      };
      yield break;
    }
    // Stored before the state change so the next Update branch can compare it with the local
    // version.
    masterDataVersion = parsedVersion;
    assetDownloadSubState = AssetDownloadSubState.MasterDataDownload;
  }

  /// <summary>
  /// Requests BundleURL with the version number appended, so version 12 fetches BundleURL + "12".
  /// Errors behave as in getMasterDataVersion. On success the text goes to Model.ParseResponse, and
  /// the local versions and the Finish state are set only when Model invokes the registered
  /// callback.
  /// </summary>
  IEnumerator GetMasterData() {
    SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(0.0f);
    SingletonMonoBehaviour<StateNowLoading>.Instance.LoadingText = "データ取得中";

    WWW wwwMasterData = new WWW(BundleURL + masterDataVersion);

    while (!wwwMasterData.isDone) {
      SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(wwwMasterData.progress);
      yield return null;
    }

    SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(1);

    if (!string.IsNullOrEmpty(wwwMasterData.error)) {
      Debug.LogError(wwwMasterData.error);
      if (wwwMasterData.error.Contains("SSLHandshakeException")) {
        StartCoroutine(GetMasterData());
      }
      else {
        Instantiate(Resources.Load("UIDialog"));
        SingletonMonoBehaviour<StateDialog>.Instance.message.text = "通信環境を整えて\nもう一度試してね";
        SingletonMonoBehaviour<StateDialog>.Instance.callback = () => {
          ResetStatus(true);
        };
      }
    }
    else {
      SingletonMonoBehaviour<Model>.Instance.ParseResponse(wwwMasterData.text);
      SingletonMonoBehaviour<Model>.Instance.callback = () => {
        // Saving the data version and the app version string together lets the next run skip the
        // download while both still match.
        SingletonMonoBehaviour<LocalData>.Instance.SetMasterDataVersion(masterDataVersion);
        SingletonMonoBehaviour<LocalData>.Instance.SetVersion("0.7.1");
        assetDownloadSubState = AssetDownloadSubState.Finish;
      };
    }
  }

  /// <summary>
  /// One bundle per character: id 12 gives bundle character_big_12 and file big_12.prefab. A cached
  /// atlas reaches the callback at once; otherwise the callback runs when DownloadAndCache
  /// finishes. Duplicate requests are not filtered here; Update answers them from the cache.
  /// </summary>
  public void SetCharacterBig(int character_id, System.Action<UIAtlas> callback = null) {
    string bundleName = "character_big_"+character_id;
    string fileName = "big_"+character_id+".prefab";

    //キャラ画像が読み込まれていたら、ロードを飛ばす
    if (atlasList != null && atlasList.ContainsKey(fileName)) {
      if (callback != null) {
        callback(atlasList[fileName]);
      }
      return;
    }

    QueueModel model;
    model.bundleName = bundleName;
    model.fileName = fileName;
    model.callback = callback;
    queue.Enqueue(model);
  }

  public void SetCharacterSmall(int character_id, System.Action<UIAtlas> callback = null) {
    // Ten characters share a bundle. Integer division already floors, so ids 120 to 129 all map to
    // index 12, bundle character_small_12 and file small_12.prefab.
    int index = Mathf.FloorToInt(character_id / 10);
    string bundleName = "character_small_"+index;
    string fileName = "small_"+index+".prefab";

    //キャラ画像が読み込まれていたら、ロードを飛ばす
    if (atlasList != null && atlasList.ContainsKey(fileName)) {
      if (callback != null) {
        callback(atlasList[fileName]);
      }
      return;
    }

    QueueModel model;
    model.bundleName = bundleName;
    model.fileName = fileName;
    model.callback = callback;
    queue.Enqueue(model);
  }

  /// <summary>
  /// Loads the atlas for the head of queue, showing the overlay unless it is already visible or a
  /// quest is running. It waits for Caching, loads the manifest once if missing, then loads the
  /// bundle through the cache by its manifest hash. The atlas is cached, passed to the callback and
  /// the bundle unloaded. Finally the head is dequeued and Wait restored.
  /// </summary>
  IEnumerator DownloadAndCache(string bundle_name, string file_name, System.Action<UIAtlas> callback = null) {
    if (!FadeManager.Instance.fadeObjects.activeSelf &&
      SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest) {
      FadeManager.Instance.fadeObjects.SetActive(true);
      FadeManager.Instance.earth.color = new Color(1, 1, 1, 1);
      FadeManager.Instance.loadingLabel.color = new Color(1, 1, 1, 1);
    }
    // Waits one frame after showing the overlay before the download work starts.
    yield return null;

    while (!Caching.ready) {
      yield return null;
    }

    if (manifest == null) {
      using (WWW www = new WWW(BundleURL + ManifestURL)) {
        while (!www.isDone) {
          SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(true);
          SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(www.progress);
          yield return null;
        }
        yield return www;
        if (!string.IsNullOrEmpty(www.error)) {
          Debug.Log(www.error);
          // When the manifest fails, the head entry is dropped and Wait is restored so later
          // queued loads can still run.
          SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
          if (queue.Count > 0) {
            queue.Dequeue();
          }
          if (queue.Count == 0) {
            FadeManager.Instance.earth.color = new Color(1, 1, 1, 0);
            FadeManager.Instance.loadingLabel.color = new Color(1, 1, 1, 0);
            FadeManager.Instance.fadeObjects.SetActive(false);
          }
          queueSubState = QueueSubState.Wait;
          yield break;
        }
        if (www.assetBundle == null) Debug.LogError("マニフェストをロード開始" + www.assetBundle.name);
        AssetBundleRequest request = www.assetBundle.LoadAssetAsync("AssetBundleManifest", typeof(AssetBundleManifest));
        if (!request.isDone) {
          yield return null;
        }
        manifest = request.asset as AssetBundleManifest;
        // Unload(false) frees the manifest bundle but keeps the loaded AssetBundleManifest, which
        // is reused for every later hash lookup.
        www.assetBundle.Unload(false);
      }
    }
    // The hash acts as the cache version: an unchanged bundle is read from disk, a changed one is
    // downloaded again.
    using (WWW www = WWW.LoadFromCacheOrDownload(BundleURL + bundle_name, manifest.GetAssetBundleHash(bundle_name))) {
      while (!www.isDone) {
        SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(www.progress);
        yield return null;
      }
      SingletonMonoBehaviour<GameController>.Instance.setNowLoadingObject(false);
      yield return www;
      // On error the callback is skipped, but the entry is still dequeued below so the queue moves
      // on.
      if (www.error != null) {
        Debug.LogError(file_name + "download had an error" + www.error);
      }
      else {
        AssetBundleRequest request = www.assetBundle.LoadAssetAsync(file_name, typeof(GameObject));
        if (!request.isDone) {
          yield return null;
        }
        GameObject assetObject = request.asset as GameObject;
        UIAtlas atlas = assetObject.GetComponent("UIAtlas") as UIAtlas;
        // The key check avoids a duplicate Add when two queued entries named the same file.
        if (atlasList != null && !atlasList.ContainsKey(file_name)) {
          atlasList.Add(file_name, atlas);
        }

        if (callback != null) {
          callback(atlas);
        }

        request = null;
        assetObject = null;
        Destroy(assetObject);
        atlas = null;
        // Unload(false) releases the bundle while the atlas object stays loaded, so the cached
        // reference remains usable.
        www.assetBundle.Unload(false);
      }
    }

    // The head is dequeued here rather than in Update, so Peek kept pointing at this job while it
    // ran; the overlay hides only when no atlas work is left.
    if (queue.Count > 0) {
      queue.Dequeue();
    }
    if (queue.Count == 0) {
      FadeManager.Instance.earth.color = new Color(1, 1, 1, 0);
      FadeManager.Instance.loadingLabel.color = new Color(1, 1, 1, 0);
      FadeManager.Instance.fadeObjects.SetActive(false);
    }

    queueSubState = QueueSubState.Wait;
  }

  /// <summary>
  /// Same pattern for all the texture requests: a hit in textureList is answered at once, otherwise
  /// the request is enqueued for DownloadAndCacheBanner. Example: id 3 gives bundle banner_3 and
  /// asset banner_3.png.
  /// </summary>
  public void SetSearchBanner(int banner_id, System.Action<Texture> callback = null) {
    string bundleName = "banner_" + banner_id;
    string fileName = "banner_" + banner_id + ".png";

    if (textureList != null && textureList.ContainsKey(fileName)) {
      if (callback != null) {
        callback(textureList[fileName]);
      }
      return;
    }

    TextureQueueModel model;
    model.bundleName = bundleName;
    model.fileName = fileName;
    model.callback = callback;
    textureQueue.Enqueue(model);
  }

  /// <summary>
  /// Same flow as SetSearchBanner with the ranking_banner_ prefix.
  /// </summary>
  public void SetRankingBanner(int banner_id, System.Action<Texture> callback = null) {
    string bundleName = "ranking_banner_" + banner_id;
    string fileName = "ranking_banner_" + banner_id + ".png";

    if (textureList != null && textureList.ContainsKey(fileName)) {
      if (callback != null) {
        callback(textureList[fileName]);
      }
      return;
    }

    TextureQueueModel model;
    model.bundleName = bundleName;
    model.fileName = fileName;
    model.callback = callback;
    textureQueue.Enqueue(model);
  }

  public void SetRankingPoint(int banner_id, System.Action<Texture> callback = null) {
    string bundleName = "point_" + banner_id;
    string fileName = "point_" + banner_id + ".png";

    if (textureList != null && textureList.ContainsKey(fileName)) {
      if (callback != null) {
        callback(textureList[fileName]);
      }
      return;
    }

    TextureQueueModel model;
    model.bundleName = bundleName;
    model.fileName = fileName;
    model.callback = callback;
    textureQueue.Enqueue(model);
  }

  public void SetSearchTicket(int search_id, System.Action<Texture> callback = null) {
    string bundleName = "search_ticket_" + search_id;
    string fileName = "search_ticket_" + search_id + ".png";

    if (textureList != null && textureList.ContainsKey(fileName)) {
      if (callback != null) {
        callback(textureList[fileName]);
      }
      return;
    }

    TextureQueueModel model;
    model.bundleName = bundleName;
    model.fileName = fileName;
    model.callback = callback;
    textureQueue.Enqueue(model);
  }

  public void SetTravelBanner(int banner_id, System.Action<Texture> callback = null) {
    string bundleName = "travel_banner_" + banner_id;
    string fileName = "travel_banner_" + banner_id + ".png";

    if (textureList != null && textureList.ContainsKey(fileName)) {
      if (callback != null) {
        callback(textureList[fileName]);
      }
      return;
    }

    TextureQueueModel model;
    model.bundleName = bundleName;
    model.fileName = fileName;
    model.callback = callback;
    textureQueue.Enqueue(model);
  }

  /// <summary>
  /// Texture counterpart of DownloadAndCache, without the overlay or gauge. The loaded texture goes
  /// to the callback and is not stored in textureList by this coroutine.
  /// </summary>
  IEnumerator DownloadAndCacheBanner(string bundle_name, string file_name, System.Action<Texture> callback = null) {
    while (!Caching.ready) {
      yield return null;
    }

    if (manifest == null) {
      using (WWW www = new WWW(BundleURL + ManifestURL)) {
        yield return www;
        if (!string.IsNullOrEmpty(www.error)) {
          Debug.Log(www.error);
          if (textureQueue.Count > 0) {
            textureQueue.Dequeue();
          }
          queueSubState = QueueSubState.Wait;
          yield break;
        }
        if (www.assetBundle == null) Debug.LogError("マニフェストをロード開始" + www.assetBundle.name);
        AssetBundleRequest request = www.assetBundle.LoadAssetAsync("AssetBundleManifest", typeof(AssetBundleManifest));
        if (!request.isDone) {
          yield return null;
        }
        manifest = request.asset as AssetBundleManifest;
        www.assetBundle.Unload(false);
      }
    }

    using (WWW www = WWW.LoadFromCacheOrDownload(BundleURL + bundle_name, manifest.GetAssetBundleHash(bundle_name))) {
      yield return www;
      if (www.error != null) {
        Debug.LogError(file_name + "download had an error" + www.error);
      }
      else {
        AssetBundleRequest request = www.assetBundle.LoadAssetAsync(file_name, typeof(Texture));
        if (!request.isDone) {
          yield return null;
        }
        Texture texture = request.asset as Texture;
        if (callback != null) {
          callback(texture);
        }
        www.assetBundle.Unload(false);
        request = null;
        texture = null;
      }
    }

    // Dequeue and the return to Wait happen together inside this check, unlike the atlas and music
    // coroutines, which restore Wait unconditionally.
    if (textureQueue.Count > 0) {
      textureQueue.Dequeue();
      queueSubState = QueueSubState.Wait;
    }
  }

  /// <summary>
  /// Lookup order is the Resources list, then musicList, then the music queue. quest and quest_boss
  /// hand over the clips held by LoadQuestMusic; other listed names load from Resources/Music on
  /// every call. A listed name with a null callback returns without loading anything.
  /// </summary>
  public void SetMusic(string file_name, System.Action<AudioClip> callback = null) {
    //Resources から読み込む場合
    if (inResourcesMusicList != null) {
      foreach (string s in inResourcesMusicList) {
        if (s == file_name) {
          if (callback != null) {
            if (file_name == "quest") {
              callback(questMusic);
            }
            else if (file_name == "quest_boss") {
              callback(questBossMusic);
            }
            else {
              resourcesMusic = Resources.Load("Music/" + file_name) as AudioClip;
              callback(resourcesMusic);
            }
          }
          return;
        }
      }
    }

    //アセットバンドルから読み込む場合
    if (musicList != null && musicList.ContainsKey(file_name)) {
      if (callback != null) {
        callback(musicList[file_name]);
      }
      return;
    }
    MusicQueueModel model;
    model.fileName = file_name;
    model.callback = callback;
    musicQueue.Enqueue(model);
  }

  /// <summary>
  /// Each clip is loaded only while its field is still null, so repeated calls cost nothing. It
  /// must run before SetMusic("quest") or SetMusic("quest_boss") if those callbacks are to get a
  /// clip.
  /// </summary>
  public void LoadQuestMusic() {
    if (questMusic == null) {
      questMusic = Resources.Load("Music/quest") as AudioClip;
    }
    if (questBossMusic == null) {
      questBossMusic = Resources.Load("Music/quest_boss") as AudioClip;
    }
  }

  /// <summary>
  /// Fetches bundle music_ plus the name and loads the clip named file_name from it, so an unlisted
  /// name "stage2" reads clip stage2 from bundle music_stage2. The overlay is shown outside quests
  /// and hidden once the music queue empties.
  /// </summary>
  IEnumerator DownloadAndCacheMusic(string file_name, System.Action<AudioClip> callback = null) {
    if (!FadeManager.Instance.fadeObjects.activeSelf &&
      SingletonMonoBehaviour<State>.Instance.CurrentState != State.GameState.Quest) {
      FadeManager.Instance.fadeObjects.SetActive(true);
      FadeManager.Instance.earth.color = new Color(1, 1, 1, 1);
      FadeManager.Instance.loadingLabel.color = new Color(1, 1, 1, 1);
    }

    while (!Caching.ready) {
      yield return null;
    }

    if (manifest == null) {
      using (WWW www = new WWW(BundleURL + ManifestURL)) {
        while (!www.isDone) {
          SingletonMonoBehaviour<StateNowLoading>.Instance.SetGauge(www.progress);
          yield return null;
        }
        yield return www;
        if (!string.IsNullOrEmpty(www.error)) {
          Debug.Log(www.error);
          if (musicQueue.Count > 0) {
            musicQueue.Dequeue();
          }
          if (musicQueue.Count == 0) {
            FadeManager.Instance.earth.color = new Color(1, 1, 1, 0);
            FadeManager.Instance.loadingLabel.color = new Color(1, 1, 1, 0);
            FadeManager.Instance.fadeObjects.SetActive(false);
          }
          queueSubState = QueueSubState.Wait;
          yield break;
        }
        if (www.assetBundle == null) Debug.LogError("マニフェストをロード開始" + www.assetBundle.name);
        AssetBundleRequest request = www.assetBundle.LoadAssetAsync("AssetBundleManifest", typeof(AssetBundleManifest));
        if (!request.isDone) {
          yield return null;
        }
        manifest = request.asset as AssetBundleManifest;
        www.assetBundle.Unload(false);
      }
    }
    string bundleName = "music_" + file_name;
    // As with atlases, the manifest hash decides whether the cached copy is reused or the bundle
    // downloaded again.
    using (WWW www = WWW.LoadFromCacheOrDownload(BundleURL + bundleName, manifest.GetAssetBundleHash(bundleName))) {
      while (!www.isDone) {
        yield return null;
      }
      yield return www;
      if (www.error != null) {
        Debug.LogError(file_name + "download had an error" + www.error);
      }
      else {
        AssetBundleRequest request = www.assetBundle.LoadAssetAsync(file_name, typeof(AudioClip));
        if (!request.isDone) {
          yield return null;
        }
        AudioClip audioClip = request.asset as AudioClip;
        if (callback != null) {
          callback(audioClip);
        }
        www.assetBundle.Unload(false);
        audioClip = null;
      }
    }

    if (musicQueue.Count > 0) {
      musicQueue.Dequeue();
    }
    if (musicQueue.Count == 0) {
      FadeManager.Instance.earth.color = new Color(1, 1, 1, 0);
      FadeManager.Instance.loadingLabel.color = new Color(1, 1, 1, 0);
      FadeManager.Instance.fadeObjects.SetActive(false);
    }

    queueSubState = QueueSubState.Wait;
  }

  /// <summary>
  /// Clearing drops only the references; later requests go through the queue again and are served
  /// from the disk cache while the hash is unchanged.
  /// </summary>
  public void ClearAtlasList() {
    if (atlasList != null) {
      atlasList.Clear();
    }
  }

  public void ClearMusicList() {
    if (musicList != null) {
      musicList.Clear();
    }
  }

  /// <summary>
  /// BundleURL ends with a slash, so bundle names, the manifest name and the master data version
  /// are appended to it directly.
  /// </summary>
  void setURL() {
    BundleURL = "https://assets.example/lm/unity3d_android2/";
    ManifestURL = "unity3d_android2";
  }

  /// <summary>
  /// Wait idles. The two download states each start one coroutine under the timeout. Finish resets
  /// the loading UI.
  /// </summary>
  public enum AssetDownloadSubState {
    Wait,
    MasterDataVersionDownload,
    MasterDataDownload,
    Finish
  };

  public struct MusicQueueModel {
    public string fileName;
    public System.Action<AudioClip> callback;
  }
  /// <summary>
  /// A callback left null in any queue entry is skipped when its load completes.
  /// </summary>
  public struct QueueModel {
    public string bundleName;
    public string fileName;
    public System.Action<UIAtlas> callback;
  }

  public enum QueueSubState {
    Wait,
    Execute,
  }

  public struct TextureQueueModel {
    public string bundleName;
    public string fileName;
    public System.Action<Texture> callback;
  }
}
}
