// Stand-in for the TAS SDK (test automation): the scene and UI queries, answered from the live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tas.Helpers;
using Tas.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class TasUIHelper
{
    private const BindingFlags PublicInstance = BindingFlags.Public | BindingFlags.Instance;

    private static readonly TasUIHelper instance = new TasUIHelper();

    public static TasUIHelper GetInstance()
    {
        return instance;
    }

    public string GetScene()
    {
        return SceneManager.GetActiveScene().name;
    }

    public List<string> GetSceneList()
    {
        List<string> names = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            names.Add(SceneManager.GetSceneAt(i).name);
        }
        return names;
    }

    public List<TasUIObject> GetGameObjectListByMarker(string marker)
    {
        return Find(go => MarkerOf(go) == marker, null);
    }

    public List<TasUIObject> GetGameObjectListByName(string name, double[] position = null)
    {
        return Find(go => go.name == name, position);
    }

    public List<TasUIObject> GetGameObjectListByText(string text, double[] position = null)
    {
        return Find(go => { Text t = go.GetComponent<Text>(); return t != null && t.text == text; }, position);
    }

    public List<TasUIObject> GetGameObjectListBySprite(string sprite, double[] position = null)
    {
        return Find(go => { Image i = go.GetComponent<Image>(); return i != null && i.sprite != null && i.sprite.name == sprite; }, position);
    }

    public List<TasUIObject> GetGameObjectListByTexture(string texture, double[] position = null)
    {
        return Find(go => { RawImage r = go.GetComponent<RawImage>(); return r != null && r.texture != null && r.texture.name == texture; }, position);
    }

    public List<TasUIObject> GetGameObjectListByPosition(double[] position)
    {
        return Find(go => true, position);
    }

    public List<TasUIObject> GetUIHierachy()
    {
        return Hierarchy(false);
    }

    public List<TasUIObject> GetUIHierachyAllComponents()
    {
        return Hierarchy(true);
    }

    public List<string> GetAllComponentTypes()
    {
        return ComponentTypes().Select(t => t.FullName).Distinct().ToList();
    }

    /// <summary>
    /// {"type", "fields": {name: type}, "properties": {name: type}} for the public instance members.
    /// </summary>
    public string GetComponentInfo(string typeName)
    {
        Type type = ComponentTypes().FirstOrDefault(t => t.FullName == typeName);
        if (type == null)
        {
            return Constants.TAS_PARAMETER_ERROR_MESSAGE;
        }
        Dictionary<string, string> fields = new Dictionary<string, string>();
        foreach (FieldInfo field in type.GetFields(PublicInstance))
        {
            fields[field.Name] = field.FieldType.FullName;
        }
        Dictionary<string, string> properties = new Dictionary<string, string>();
        foreach (PropertyInfo property in type.GetProperties(PublicInstance))
        {
            if (property.GetIndexParameters().Length == 0)
            {
                properties[property.Name] = property.PropertyType.FullName;
            }
        }
        Dictionary<string, object> info = new Dictionary<string, object>();
        info["type"] = type.FullName;
        info["fields"] = fields;
        info["properties"] = properties;
        return JsonMapper.ToJson(info);
    }

    // Each componentInfoList entry is {component type, member name, value}; an object must match every entry.
    public List<TasUIObject> GetCustomObjectListByMarker(List<string[]> componentInfoList, string marker, double[] position)
    {
        return FindCustom(componentInfoList, false, go => MarkerOf(go) == marker, position);
    }

    public List<TasUIObject> GetCustomObjectListByName(List<string[]> componentInfoList, string name, double[] position)
    {
        return FindCustom(componentInfoList, false, go => go.name == name, position);
    }

    public List<TasUIObject> GetCustomObjectListByPosition(List<string[]> componentInfoList, double[] position)
    {
        return FindCustom(componentInfoList, false, go => true, position);
    }

    public List<TasUIObject> GetCustomObjectListByValue(List<string[]> componentInfoList, double[] position)
    {
        return FindCustom(componentInfoList, true, go => true, position);
    }

    private static List<TasUIObject> FindCustom(List<string[]> infos, bool byValue, Func<GameObject, bool> match, double[] position)
    {
        if (infos == null || infos.Count == 0)
        {
            return new List<TasUIObject>();
        }
        return Find(go => match(go) && infos.All(info => Carries(go, info, byValue)), position);
    }

    private static bool Carries(GameObject go, string[] info, bool byValue)
    {
        if (info == null || info.Length < (byValue ? 3 : 1))
        {
            return false;
        }
        foreach (Component component in go.GetComponents<Component>())
        {
            if (component == null || component.GetType().FullName != info[0])
            {
                continue;
            }
            if (!byValue)
            {
                return true;
            }
            FieldInfo field = component.GetType().GetField(info[1], PublicInstance);
            PropertyInfo property = field == null ? component.GetType().GetProperty(info[1], PublicInstance) : null;
            object value = field != null ? field.GetValue(component) : property != null ? property.GetValue(component) : null;
            if (value != null && value.ToString() == info[2])
            {
                return true;
            }
        }
        return false;
    }

    private static string MarkerOf(GameObject go)
    {
        TasMarker marker = go.GetComponent<TasMarker>();
        return marker != null ? marker.Marker : null;
    }

    private static IEnumerable<GameObject> ActiveObjects()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Select(t => ((Transform)t).gameObject);
    }

    // The types of the components on active objects, a missing script's null skipped.
    private static IEnumerable<Type> ComponentTypes()
    {
        return ActiveObjects().SelectMany(go => go.GetComponents<Component>()).Where(c => c != null).Select(c => c.GetType());
    }

    private static List<TasUIObject> Find(Func<GameObject, bool> match, double[] position)
    {
        List<TasUIObject> found = new List<TasUIObject>();
        foreach (GameObject go in ActiveObjects())
        {
            if (match(go) && Contains(go, position))
            {
                TasUIObject uiObject = new TasUIObject();
                uiObject.SetObject(go);
                found.Add(uiObject);
            }
        }
        return found;
    }

    // A position (x, y) filters only when given; an object without a RectTransform has no screen rect.
    private static bool Contains(GameObject go, double[] position)
    {
        if (position == null || position.Length < 2)
        {
            return true;
        }
        if (go.GetComponent<RectTransform>() == null)
        {
            return false;
        }
        double[] rect = UGUIPositionHelper.GetUGUIScreenRect(go);
        return position[0] >= rect[0] && position[0] <= rect[0] + rect[2] && position[1] >= rect[1] && position[1] <= rect[1] + rect[3];
    }

    private static List<TasUIObject> Hierarchy(bool allComponents)
    {
        List<TasUIObject> roots = new List<TasUIObject>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            foreach (GameObject root in SceneManager.GetSceneAt(i).GetRootGameObjects())
            {
                if (root.activeInHierarchy)
                {
                    roots.Add(Node(root, allComponents));
                }
            }
        }
        return roots;
    }

    private static TasUIObject Node(GameObject go, bool allComponents)
    {
        TasUIObject node = new TasUIObject();
        if (allComponents)
        {
            node.SetObjectAllComponents(go);
        }
        else
        {
            node.SetObject(go);
        }
        foreach (Transform child in go.transform)
        {
            if (child.gameObject.activeSelf)
            {
                node.children.Add(Node(child.gameObject, allComponents));
            }
        }
        return node;
    }
}
