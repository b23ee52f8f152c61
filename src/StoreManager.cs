/*
 * Runs the store popup, which exists once as a static object created on the first Show. Start sets
 * up the ball grid. BuyBall selects an owned ball, buys a locked one for 10 diamonds, or switches
 * to the Insufficient panel and keeps the ball index. WatchAd then either runs a callback set by
 * ShowAdOffer or unlocks that ball. BackToBalls decides whether Back returns to the balls panel or
 * closes the store.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

class StoreManager : Singleton<StoreManager>
{
    public Transform BallsParent;
    public GameObject Balls;
    public GameObject Insufficient;

    /// <summary>
    /// Static, so one store object is reused across Show calls.
    /// </summary>
    private static GameObject Store = null;
    /// <summary>
    /// Set by Show and run once by Hide, then cleared.
    /// </summary>
    private static System.Action OnClose;
    private int BallToBuy;
    /// <summary>
    /// When ShowAdOffer sets this, a rewarded ad runs it instead of unlocking BallToBuy.
    /// </summary>
    private UnityAction RewardCallback;
    private bool BackToBalls = true;
    private void Start()
    {
        // Expects BallsStatus to have an entry for each child. Owned balls have their layout reset
        // and their lock pieces hidden.
        int balls = BallsParent.childCount;
        for (int i = 0; i < balls; i++)
        {
            if (SettingsManager.Instance.BallsStatus[i])
            {
                Utils.GetChild(BallsParent, i, 0).localPosition = Vector2.zero;
                Utils.GetChild(BallsParent, i, 0, 1).localPosition = Vector2.zero;
                Utils.SetActive(false,
                Utils.GetChild(BallsParent, i, 1).gameObject,
                Utils.GetChild(BallsParent, i, 0, 2).gameObject,
                Utils.GetChild(BallsParent, i, 0, 3).gameObject
                );
            }
            // Copy of the loop variable so each listener keeps its own index rather than the
            // shared i.
            int j = i;
            BallsParent.GetChild(i).GetComponent<Button>().onClick.AddListener(
                () => BuyBall(j)
                );
        }
        // Only the selected ball spins; BuyBall moves the spin when the selection changes.
        Utils.GetChild(BallsParent, SettingsManager.Instance.SelectedBall, 0, 1).GetComponent<RotateEternally>().enabled = true;
        Balls.SetActive(true);
        Insufficient.SetActive(false);
    }

    public void BuyDiamonds(int i)
    {
        ScoreManager.Instance.Diamonds.Add(i);
    }

    public void BuyBall(int i)
    {
        if (SettingsManager.Instance.BallsStatus[i])
        {
            // Owned ball: the spin moves from the old selection to the new one.
            Utils.GetChild(BallsParent, SettingsManager.Instance.SelectedBall, 0, 1).GetComponent<RotateEternally>().enabled = false;
            SettingsManager.Instance.SelectBall(i);
            Utils.GetChild(BallsParent, SettingsManager.Instance.SelectedBall, 0, 1).GetComponent<RotateEternally>().enabled = true;
        }
        else if (ScoreManager.Instance.Diamonds.Add(-10))
        {
            // Reached when Add(-10) reports success; when it reports false, the else branch opens
            // the Insufficient panel instead.
            SettingsManager.Instance.UnlockBall(i);
            Utils.GetChild(BallsParent, i, 0, 1).localPosition = Vector2.zero;
            Utils.GetChild(BallsParent, i, 0).localPosition = Vector2.zero;
            Utils.SetActive(false,
            Utils.GetChild(BallsParent, i, 1).gameObject,
            Utils.GetChild(BallsParent, i, 0, 2).gameObject,
            Utils.GetChild(BallsParent, i, 0, 3).gameObject
            );
        }
        else
        {
            // WatchAd unlocks this index when no RewardCallback is set.
            BallToBuy = i;
            Insufficient.SetActive(true);
            Balls.SetActive(false);
        }
    }

    public void WatchAd()
    {
        if (RewardCallback != null)
        {
            AdManager.ShowReward(
                () =>
                {
                    // The external callback runs once and is cleared after the ad's reward.
                    RewardCallback.Invoke();
                    RewardCallback = null;
                }
                );
        }
        else
            AdManager.ShowReward(
            () =>
            {
                SettingsManager.Instance.UnlockBall(BallToBuy);
                Utils.GetChild(BallsParent, BallToBuy, 0).localPosition = Vector2.zero;
                Utils.GetChild(BallsParent, BallToBuy, 0, 1).localPosition = Vector2.zero;
                Utils.SetActive(false,
                Utils.GetChild(BallsParent, BallToBuy, 1).gameObject,
                Utils.GetChild(BallsParent, BallToBuy, 0, 2).gameObject,
                Utils.GetChild(BallsParent, BallToBuy, 0, 3).gameObject
                );
                // Returns to the balls panel once the ball is unlocked.
                Utils.SetActive(true, Balls);
                Utils.SetActive(false, Insufficient);
            }
            );
    }

    public static void Show(System.Action OnClose = null)
    {
        StoreManager.OnClose = OnClose;
        if (Store == null)
        {
            // Created only on the first call; later calls reactivate the same object and replace
            // OnClose.
            Store = Instantiate(SharedReferences.Instance.Prefab_Store);
        }
        Store.SetActive(true);
    }

    public void HidePopup()
    {
        Hide();
    }

    public static void Hide()
    {
        // Needs Show to have created the store first.
        Store.SetActive(false);
        if (OnClose != null)
        {
            OnClose();
            OnClose = null;
        }
    }

    public void ShowBalls()
    {
        Utils.SetActive(true, Balls);
        Utils.SetActive(false, Insufficient);
    }

    public void ShowAdOffer(UnityAction Callback)
    {
        RewardCallback = Callback;
        StartCoroutine(_ShowAdOffer());
    }

    private IEnumerator _ShowAdOffer()
    {
        // Cleared so that Back closes the whole store instead of returning to the balls panel.
        BackToBalls = false;
        // Waiting one frame lets Start, which shows Balls and hides Insufficient, run first on a
        // freshly created store, so it cannot undo this switch.
        yield return null;
        Utils.SetActive(false, Balls);
        Utils.SetActive(true, Insufficient);
    }

    public void Back()
    {
        if (BackToBalls)
        {
            Utils.SetActive(true, Balls);
            Utils.SetActive(false, Insufficient);
        }
        else
        {
            Hide();
            // Reset after closing so that a later Insufficient screen reached from BuyBall returns
            // to the balls panel.
            BackToBalls = true;
        }
    }
}
