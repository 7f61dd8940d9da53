/*
 * Polls Unity's location service about once a second, starting it when it is stopped and caching
 * the last reading while it runs. The getters return cached coordinates and fall back to the
 * public defaults per axis when a value is 0.
 */
using UnityEngine;

public class GPSManager : SingletonMonoBehaviour<GPSManager>
{
    public LocationServiceStatus Status;
    public LocationInfo Location;
    float time = 0;

    public float defaultLatitude = 35.658306f;
    public float defaultLongitude = 139.745480f;

    // Use this for initialization
    void Start () {
    }
    
    // Update is called once per frame
    void Update () {
        // 1秒毎に取得し直す
        time += Time.deltaTime;
        if (1.0f < time) {
            // Resetting to 0 rather than subtracting drops the overshoot, so polls come slightly
            // more than a second apart.
            time = 0;
            Status = Input.location.status;

                if (Input.location.isEnabledByUser) {
                    switch (Status)
                    {
                        case LocationServiceStatus.Stopped:
                            // Starting moves the service on to Initializing, and a later poll sees
                            // Running and caches data.
                            Input.location.Start();
                            break;
                        case LocationServiceStatus.Running:
                            // Location is kept between polls. Before the first Running poll it is
                            // the zeroed struct, so both getters return defaults.
                            Location = Input.location.lastData;
                            break;
                        default:
                            break;
                    }
            }
        }
    }

    public float GetLatitude()
    {
        // A zero value counts as no fix, so it falls back to the default.
        if (0 != Location.latitude)
        {
            return Location.latitude;
        }
        else
        {
            return defaultLatitude;
        }
    }

    public float GetLongitude()
    {
        // Each axis falls back on its own, so a reading with longitude 0 pairs the real latitude
        // with the default longitude.
        if (0 != Location.longitude)
        {
            return Location.longitude;
        }
        else
        {
            return defaultLongitude;
        }
    }

}
