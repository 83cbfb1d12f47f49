using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// This manager handles all ads that are displayed in the game. 
/// Just call ShowAdIfTime once at every level start so the ads show up at most once per ad interval. Or call ShowAd if you DONT WANT to deal with visibility frequenzy.
/// To instantiate, just get AdManager.instance
/// To get information on Ad Start and End use the public events and pass a function.
/// AdManager is a singleton that lives over scene loads.
/// </summary>
public class AdManager : MonoBehaviour
{
    static AdManager privateInstance = null;

    public static AdManager instance
    {
        get
        {            
            // Created on first access. Awake then keeps it across scene loads.
            if (privateInstance == null)
            {
                privateInstance = new GameObject("AdManager", typeof(AdManager)).GetComponent<AdManager>();
            }
            return privateInstance;
        }
    }

    private float timeSinceLastAd;
    private float adTimer = 60f;

    /// <summary>
    /// These events are called at the start and end of an ad.
    /// </summary>    
    public System.Action OnAdStart;
    public System.Action<ShowResult> OnAdEnd;

    public bool inAd;
        
    void Awake()
    {
        DontDestroyOnLoad(this);
        inAd = false;
    }

    void Start()
    {       
    }

    /// <summary>
    /// Shows the ad only if enough time has passed since the last one.
    /// </summary>    
    public void ShowAdIfTime()
    {
        // The stamp starts at 0, so with adTimer at 60 no ad shows before Time.time passes 60. The
        // stamp advances even when no ad is ready.
        if (Time.time > timeSinceLastAd + adTimer)
        {
            timeSinceLastAd = Time.time;
            ShowAd();
        }
    }

    /// <summary>
    /// Call this to handle ad triggering on your own, no conditions are checked.
    /// Shows the ad.
    /// If OnAdStart is not null, it is called.
    /// Pauses Time by setting it to 0.
    /// </summary>
    public void ShowAd()
    {
        if (Advertisement.IsReady())
        {
            inAd = true;

            ShowOptions result = new ShowOptions();
            result.resultCallback = OnAdEndResult;
            Advertisement.Show(result);

            if (OnAdStart != null)
            {
                OnAdStart();
            }

            // With timeScale at 0, scaled timers and WaitForSeconds stop. Callers can use inAd to
            // tell whether an ad is running.
            Time.timeScale = 0;
        }
    }

    void OnAdEndResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                break;
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }

        if (OnAdEnd != null)
        {
            OnAdEnd(result);
        }

        //To handle coroutines frozen in ads
        inAd = false;
    }
           
    void Update()
    {
    }
}
