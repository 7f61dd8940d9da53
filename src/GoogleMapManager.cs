/*
 * Fetches a Google Static Maps or Street View image for the current point and hands the texture to
 * a callback. decideGoogleMapURL picks the point from GPS, a tutorial stock location or a travel
 * destination. A DownloadMap coroutine then requests the URL. On a network error it asks the
 * player and retries the same URL. A reply under 10000 bytes counts as no image and is retried up
 * to five times, with coordinates rounded one decimal coarser each time. noMapCount is shared
 * state: SetGoogleMap resets it, and overlapping requests would share it.
 */
using System;
using System.Collections;
using UnityEngine;

public class GoogleMapManager : SingletonMonoBehaviour<GoogleMapManager>
{
    public enum MapType
    {
        StaticMap,
        StreetView
    }

    // 取得できない場合、少しずつズレた位置を設定し再度通信する場合のカウンタ
    private int noMapCount = 0;

    /// <summary>
    /// Sent as "2048x2048" together with scale=2.
    /// </summary>
    private int size = 2048;
    private int zoom = 17;  // 17:15m

    public float defaultPitch = -15.0f;

    public void Awake()
    {
        if (this != SingletonMonoBehaviour<GoogleMapManager>.Instance) {
            UnityEngine.Object.Destroy(this);
        }
    }

    /// <summary>
    /// Each call starts a fresh count of five small-image retries. With a null action, the
    /// downloaded texture is dropped.
    /// </summary>
    public void SetGoogleMap(MapType map_type, float pitch = -15.0f, Action<Texture> action = null)
    {
        noMapCount = 0;
        string url = decideGoogleMapURL (map_type, pitch);
        StartCoroutine (DownloadMap (url, map_type, action, pitch));
    }

    IEnumerator DownloadMap(string url, MapType map_type, Action<Texture> action = null, float pitch = -15.0f)
    {
        WWW downloadImg = new WWW(url);

        // The coroutine resumes only when the request has finished, with or without an error.
        yield return downloadImg;
        if (!string.IsNullOrEmpty(downloadImg.error))
        {
            // Every confirmation retries the same URL without raising noMapCount, so there is no
            // limit on these retries.
            UnityEngine.Object.Instantiate(Resources.Load("UIDialog"));
            SingletonMonoBehaviour<StateDialog>.Instance.message.text = "通信に失敗したよ\nもう一度通信するね";
            SingletonMonoBehaviour<StateDialog>.Instance.callback = delegate (){
                StartCoroutine(DownloadMap(url, map_type, action, pitch));
            };
        }
        else if (downloadImg.size < 10000 && noMapCount < 5)
        {
            // サイズが小さいのは取得出来ていないので再取得する
            noMapCount++;
            // Building the URL again after noMapCount is raised rounds the coordinates more
            // coarsely; the pitch stays the one SetGoogleMap was given.
            string newUrl = decideGoogleMapURL (map_type, pitch);
            // Once noMapCount reaches 5, a small reply falls through to the else branch and is
            // passed to action as it is.
            StartCoroutine (DownloadMap (newUrl, map_type, action, pitch));
        }
        else
        {
            if (action != null) {
                action (downloadImg.texture);
            }

            downloadImg = null;
        }
    }

    /// <summary>
    /// Point priority, lowest to highest: the GPS fields read directly, the stock location for
    /// Street View while tutorialProgress is 0, the GPS defaults when either value is 0, then a
    /// travel model whose travelId is not 0.
    /// </summary>
    private string decideGoogleMapURL(MapType map_type, float pitch = -15.0f)
    {
        // valueはgoogleストリートビュー上でアクセスできるパラメータ的な意味合いがあるので、
        // それぞれ必要パラメータを探して追加していく

        // 緯度、経度
        float lat = SingletonMonoBehaviour<GPSManager>.Instance.Location.latitude;
        float lng = SingletonMonoBehaviour<GPSManager>.Instance.Location.longitude;
        if (map_type == MapType.StreetView) {
            if (SingletonMonoBehaviour<Garveto.UserMapModel>.Instance.Get ().tutorialProgress == 0) {
                // とりあえず今は初めて開くとき、公園の横の駐車場から始まるようにしている
                lat = SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().latitude;
                lng = SingletonMonoBehaviour<Garveto.MasterLocationListModel>.Instance.GetStock().longitude;
            }
        }

        // Checked after the street-view override, so a zero point stored for the tutorial is also
        // replaced by the default. Only 0 means no fix: a negative value is a real position.
        if (lat == 0 || lng == 0)
        {
            lat = SingletonMonoBehaviour<GPSManager>.Instance.defaultLatitude;
            lng = SingletonMonoBehaviour<GPSManager>.Instance.defaultLongitude;
        }

        // Applied after the zero check, so a selected travel point wins over everything else and
        // its coordinates are not checked for 0.
        if (SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.travelId != 0)
        {
            lat = SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.latitude;
            lng = SingletonMonoBehaviour<Garveto.MasterTravelListModel>.Instance.stockMasterTravelModel.longitude;
        }

        // 再取得のたびに小数点以下をちょっと減らす
        if (0 < noMapCount)
        {
            // The decimal count comes from the float's invariant text form, whatever the culture's
            // decimal separator.
            string[] latArr = lat.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');
            // Coordinates are taken fresh each call, so rounding does not build up. If lat's text
            // is "35.6583", latLength is 4: the first retry rounds to 35.658 and the second to
            // 35.66.
            int latLength = latArr.Length > 1 ? latArr[1].Length : 0;
            if (noMapCount <= latLength)
            {
                lat = (float)System.Math.Round(lat, latLength - noMapCount, MidpointRounding.AwayFromZero);
            }
            else
            {
                // When retries outnumber the decimals, the value is rounded to a whole number.
                lat = (float)System.Math.Round(lat, 0, MidpointRounding.AwayFromZero);
            }

            // 再取得のたびに小数点以下をちょっと減らす
            string[] lngArr = lng.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');
            int lngLength = lngArr.Length > 1 ? lngArr[1].Length : 0;

            if (noMapCount <= lngLength)
            {
                lng = (float)System.Math.Round(lng, lngLength - noMapCount, MidpointRounding.AwayFromZero);
            }
            else
            {
                lng = (float)System.Math.Round(lng, 0, MidpointRounding.AwayFromZero);
            }
        }

        string url = string.Empty; // resultで組み立てるので、入れたドメイン

        // とりあえず固定値
        if (map_type == MapType.StaticMap) {
            url = "https://maps.googleapis.com/maps/api/staticmap";
        } else if (map_type == MapType.StreetView) {
            url = "https://maps.googleapis.com/maps/api/streetview";
        }
        string result = string.Empty;
        if (map_type == MapType.StaticMap) {
            // Invariant formatting keeps '.' for decimals, so the comma between latitude and
            // longitude stays unambiguous.
            result += "center=" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", lat, lng);
        } else if (map_type == MapType.StreetView) {
            result += "&location=" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", lat, lng);
        }
        result += "&zoom=" + zoom.ToString();
        result += "&size=" + string.Format("{0}x{0}", size);
        result += "&scale=2";
        result += "&maptype=roadmap";   // roadmap: 道路, satellite: 衛星写真
        result += "&format=png32";
        if (map_type == MapType.StreetView) {
            result += "&pitch=" + pitch;
            result += "&heading=-10.0";
        }
        // The sensor parameter is always sent as false.
        bool is_sensor = false;
        result += "&sensor=" + (is_sensor ? "true" : "false");

        string google_map_url = url + "?" + result;

        return google_map_url;
    }
}
