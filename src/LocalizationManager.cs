/*
 * Holds a table from keys to display text, loaded from JSON, and looks text up by the name of a
 * LocalizationKey. LocalizationData and LocalizationItem are the shapes JsonUtility fills, with k
 * as key and v as text. LoadLocalizedText must run before any lookup can find text, and IsReady
 * becomes true once it has.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem
{
    public string k;
    public string v;
}

public class LocalizationManager : Singleton<LocalizationManager>
{

    private Dictionary<string,string> localizedText = new Dictionary<string,string>();
    private bool isReady;
    private const string missingTextString = "Localized text not found";

    public void LoadLocalizedText(string dataAsJson)
     {
        LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);
        for (int i = 0; i < loadedData.items.Length; i++)
        {
            // Dictionary.Add throws on a key that is already present. A repeated k in the JSON, or
            // a second load into the same table, stops the load before isReady is set.
            localizedText.Add(loadedData.items[i].k, loadedData.items[i].v);
        }

        isReady = true;
    }

    public string GetLocalizedValue(LocalizationKey key)
     {
        string result = missingTextString;    
        Debug.Log("[Debug] key:" + key);
        string strKey = key.ToString();
        if (localizedText.ContainsKey(strKey))
        {
            result = localizedText[strKey];
        }
        else
        {
            // A missing key falls back to the enum name itself, so missingTextString is
            // overwritten on both paths and never returned.
            result = key.ToString();
        }
        return result;
    }

    public bool IsReady
    {
        get { return isReady; }
    }
}
