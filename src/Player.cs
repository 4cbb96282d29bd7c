/*
 * Serializable record of a user's uid, name and country.
 */
using System;

using UnityEngine;

[Serializable]
public class Player {
    public string uid;
    public string name;
    public string country;
}
