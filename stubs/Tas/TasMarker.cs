// Stand-in for the TAS SDK (test automation): the marker component automation finds objects by.
using UnityEngine;

public class TasMarker : MonoBehaviour
{
    public string Marker;
}
