/*
 * Shows a waiting popup while matchmaking runs and takes it down when a match is found or the user
 * backs out. Awake claims the unique back-button slot and subscribes to the match-found event.
 * Every teardown path ends in DestroyThis, which drops that subscription. DestroyWithoutDisconnect
 * and the back-button path also stop matchmaking; DestroyKeepFindingMatch only tears the popup
 * down, and only DestroyWithoutDisconnect clears the unique slot.
 */
using UnityEngine;

public class FindingMatchPopup : MonoBehaviour, IBackButtonApplicable
{
    private void Awake()
    {
        Debug.Log("FindMatchPopup - Awake()");
        Singleton<BackButtonComponent>.Instance.SetUniqueBackButtonApplicable(this);
        Singleton<NetworkComponent>.Instance.OnMatchFound +=
            NetworkComponentInstanceOnMatchFound;
    }

    /// <summary>
    /// Unsubscribes first so the event cannot reach a destroyed object; SetActive(false) hides it
    /// at once because Destroy only takes effect at the end of the frame.
    /// </summary>
    void DestroyThis()
    {
        Debug.Log("FindingMatchPopup - DestroyThis()");
        Singleton<NetworkComponent>.Instance.OnMatchFound -= NetworkComponentInstanceOnMatchFound;
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void NetworkComponentInstanceOnMatchFound(Stone[,] arg1, bool arg2, com.obvovan.reversi.protocol.Player arg3, com.obvovan.reversi.protocol.Player arg4)
    {
        // Despite its name, this also cancels matchmaking and releases the unique back-button handler.
        DestroyWithoutDisconnect();
    }

    public void DestroyKeepFindingMatch()
    {
        DestroyThis();
    }

    public void DestroyWithoutDisconnect()
    {
        Singleton<BackButtonComponent>.Instance.ClearUniqueBackButtonApplicable();
        Singleton<NetworkComponent>.Instance.CancelFindingMatch();
        DestroyThis();
    }

    public void OnCancelClicked()
    {
        Debug.Log("FindingMatchPopup - OnCancelClicked()");
        // The on-screen cancel button goes through the same back-button path as the device back
        // key.
        Singleton<BackButtonComponent>.Instance.ProccedBackButtonEffect();
    }

    public void BeforeBackButtonEffect()
    {
        Debug.Log("FindingMatchPopup - BeforeBackButtonEffect()");
        Singleton<BackButtonComponent>.Instance.ProccedBackButtonEffect();
    }

    public void ApplyBackButtonEffect()
    {
        Singleton<NetworkComponent>.Instance.CancelFindingMatch();
        DestroyThis();
    }
}
