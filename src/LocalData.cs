/*
 * Stores client-side settings in PlayerPrefs under fixed keys. It covers the app version, master
 * data and notice versions, character sort, the search tutorial flag, title id, last ad time and
 * the last subspecies occurrence. Each getter returns a fixed default when its key is missing, so
 * reads never need a prior write. Apart from the singleton check in Awake, the methods share no
 * state beyond PlayerPrefs.
 */
using System.Text;
using Garveto;
using UnityEngine;

public class LocalData : SingletonMonoBehaviour<LocalData>
{
    public void Awake()
    {
        // A duplicate instance removes only this component, not its GameObject.
        if (this != SingletonMonoBehaviour<LocalData>.Instance) {
            Destroy(this);
        }
    }

    // Use this for initialization
    void Start () {

    }

    // クライアントで管理するバージョン
    public void SetVersion(string version)
    {
        PlayerPrefs.SetString ("app_version", version);
    }

    public string GetVersion()
    {
        return PlayerPrefs.GetString ("app_version", string.Empty);
    }

    // マスターデータのバージョン
    public void SetMasterDataVersion(int version)
    {
        PlayerPrefs.SetInt ("version", version);
    }

    public int GetMasterDataVersion()
    {
        return PlayerPrefs.GetInt ("version", 0);
    }

    // お知らせ情報のバージョン
    public void SetInformationVersion(int version)
    {
        PlayerPrefs.SetInt ("information_version", version);
    }

    public int GetInformationVersion()
    {
        return PlayerPrefs.GetInt ("information_version", 0);
    }

    // キャラソート情報
    public void SetCharacterSort(int sort)
    {
        PlayerPrefs.SetInt("character_sort", sort);
    }

    public int GetCharacterSort()
    {
        // With no saved choice, sort mode 1 is returned.
        return PlayerPrefs.GetInt("character_sort", 1);
    }

    /// <summary>
    /// 他のチュートリアル情報をチェック:ユーザーステータスにて
    /// </summary>

    public void SetTutorialSearch()
    {
        // The flag is kept as the string "true", and no method here resets it.
        PlayerPrefs.SetString("tutorial_search", "true");
    }

    public bool GetTutorialSearch()
    {
        // A missing key parses "false"; any stored text other than true/false in any case would
        // make bool.Parse throw.
        return bool.Parse(PlayerPrefs.GetString("tutorial_search", "false"));
    }

    // ツイート文に使う
    public void SetTitleId(int title_id)
    {
        PlayerPrefs.SetInt ("title_id", title_id);
    }

    public int GetTitleId()
    {
        return PlayerPrefs.GetInt ("title_id", 0);
    }

    // 前回サーバーから取得した情報を送りあったときに使うデータ

    // 最終広告取得時間(ユリティ追加分)
    public void SetLastAdTime(long time)
    {
        // PlayerPrefs has no long setter, so the value is stored as text.
        PlayerPrefs.SetString ("ad_last_updated_at", time.ToString());
    }

    public long GetLastAdTime()
    {
        string time = PlayerPrefs.GetString ("ad_last_updated_at", "0");
        long ret_time = 0;
        // Text that does not parse as a long yields 0, the same as a missing key.
        try {
            ret_time = long.Parse(time);
        } catch {
            ret_time = 0;
        }
        return ret_time;
    }

    // 亜種の情報(スタンプラリー、ドキドキ最後に送った位置情報)
    public void SetSubspeciesTime(int location_id, long time)
    {
        // Stored as "id_time", so location 12 at time 1500 becomes "12_1500".
        string val = location_id + "_" + time;
        PlayerPrefs.SetString ("subspecies_last_occurrence_time", val);
    }

    public MasterLocationListModel.SubspeciesOccurrenceModel GetSubspeciesTime()
    {
        // A missing key gives "0_0", which reads back as location 0 and time 0.
        string val = PlayerPrefs.GetString("subspecies_last_occurrence_time", "0_0");
        string[] val_arr = val.Split('_');
        return new MasterLocationListModel.SubspeciesOccurrenceModel {
            locationId = int.Parse(val_arr[0]),
            time = int.Parse(val_arr[1])
        };
    }
}
