/*
 * Holds a snapshot of a GameObject for TAS queries: id, name, marker, screen rect and position,
 * component class names with short type tags, and the shown text, sprite or texture name.
 * SetObject takes the UI path when the object has a Button, Text, Image or RawImage; otherwise it
 * records only name, id and marker. Nothing here fills children.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Tas.Helpers;

public sealed class TasUIObject {
    public int instanceId;
    public ArrayList clazz = new ArrayList();
    public string name = string.Empty;
    public ArrayList type = new ArrayList();
    /// <summary>
    /// Two values for position and four for rect, filled by UGUIPositionHelper on the UI path; for
    /// other objects they stay zero.
    /// </summary>
    public double[] position = new double[2];
    public double[] rect = new double[4];
    public string marker = string.Empty;
    public string text = string.Empty;
    public string sprite = string.Empty;
    public string texture = string.Empty;
    public ArrayList children = new ArrayList();

    // set GameObject - GameObject has no [UI.Button, UI.Text, UI.Image, UI.RawImage]
    public void SetObject(GameObject gameObject) {
         // Any one of the four components selects the UI path; the null rect makes SetUGUIObject
         // compute the rect itself.
         if (gameObject.GetComponent<UnityEngine.UI.Button>() != null ||
            gameObject.GetComponent<UnityEngine.UI.Text>() != null ||
            gameObject.GetComponent<UnityEngine.UI.Image>() != null ||
            gameObject.GetComponent<UnityEngine.UI.RawImage>() != null)
        {
            SetUGUIObject(gameObject, null);
        } else {
            name = gameObject.name;
            instanceId = gameObject.GetInstanceID();

            TasMarker marker = gameObject.GetComponent<TasMarker>();
            if (marker != null) {
                this.marker = marker.Marker;
            }
        }
    }

    // set UI GameObject - GameObject has one or more [uGUI.Button, uGUI.Text, uGUI.Image, uGUI.RawImage]
    public void SetUGUIObject(GameObject gameObject, double[] rect = null) {
        name = gameObject.name;
        instanceId = gameObject.GetInstanceID();

        TasMarker marker = gameObject.GetComponent<TasMarker>();
        if (marker != null) {
            this.marker = marker.Marker;
        }

        // A caller may pass a precomputed rect; position is then derived from whichever rect is
        // used.
        if (rect != null) {
            this.rect = rect;
        } else {
            this.rect = UGUIPositionHelper.GetUGUIScreenRect(gameObject);
        }
        
        position = UGUIPositionHelper.GetUGUIScreenPosition(this.rect);

        // Button is recorded together with the first of Text, Image or RawImage found, because the
        // returns below stop after one of them. For example, a Button with an Image gives clazz
        // [Button, Image] and type ["button", "image"].
        if (gameObject.GetComponent<UnityEngine.UI.Button>() != null) {
            clazz.Add("UnityEngine.UI.Button");
            type.Add("button");
        }
        
        //add text
        UnityEngine.UI.Text textComponent = gameObject.GetComponent<UnityEngine.UI.Text>();
        if (textComponent != null) {
            clazz.Add("UnityEngine.UI.Text");
            type.Add("text");
            if (textComponent.text != null) {
                text = textComponent.text;
            }
            return;
        }

        //add image
        UnityEngine.UI.Image imageComponent = gameObject.GetComponent<UnityEngine.UI.Image>();
        if (imageComponent != null) {
            clazz.Add("UnityEngine.UI.Image");
            type.Add("image");
            if (imageComponent.sprite != null) {
                sprite = imageComponent.sprite.name;
            }
            return;
        }

        //add texture
        UnityEngine.UI.RawImage textureComponent = gameObject.GetComponent<UnityEngine.UI.RawImage>();
        if (textureComponent != null) {
            clazz.Add("UnityEngine.UI.RawImage");
            type.Add("texture");
            if (textureComponent.texture != null) {
                texture = textureComponent.texture.name;
            }
            return;
        }
    }

    public void SetObjectAllComponents(GameObject gameObject) {
        // Every component's full type name is added first, then SetObject runs. On the UI path the
        // Button, Text, Image or RawImage name is appended again, so a Button appears twice in
        // clazz.
        Component[] components = gameObject.GetComponents<Component>();
        foreach (Component component in components) {
            // Null entries in the component array are skipped.
            if (component != null) {
                clazz.Add(component.GetType().FullName);
            }
        }
        SetObject(gameObject);
    }



}
