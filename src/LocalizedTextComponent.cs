/*
 * Shows the localized string for key on this object's Text component, blanking it at Start and
 * filling it once LocalizationManager reports ready.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedTextComponent : MonoBehaviour
{
    public LocalizationKey key;

    void Start()
    {
        gameObject.GetComponent<Text>().text = string.Empty;

        StartCoroutine(SetLocalizedText());
    }

    IEnumerator SetLocalizedText()
    {
        Text text = gameObject.GetComponent<Text>();

        while (!Singleton<LocalizationManager>.Instance.IsReady)
        {
            yield return null;
        }
        
        text.text = Singleton<LocalizationManager>.Instance.GetLocalizedValue(key);
    }
}
