using System;

using UnityEngine;

/// <summary>
/// JsonUtility maps only public fields with matching names.
/// </summary>
[Serializable]
public class SignInResDto
{
    public string uid;          // 아이디
    public string name;         // 유저 이름
    public string country;      // 국가

    public string cellColor1;   // 내 색상
    public string cellColor2;   // 상대방 색상

    public static SignInResDto CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<SignInResDto>(jsonString);
    }
}
