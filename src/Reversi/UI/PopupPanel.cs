/*
 * A reusable modal dialog with a title, a message and one or two buttons, built from the "Popup"
 * prefab in Resources by the static OpenPopup overloads. While enabled it marks a popup as open in
 * BackButtonComponent; closing clears that flag, hides the object and destroys it. The okay and
 * cancel buttons run their callback first and then close. Escape and ApplyBackButtonEffect close
 * without any callback, while CloasePopupByBackButton runs the cancel callback before closing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Reversi.UI
{
    public class PopupPanel : MonoBehaviour, IBackButtonApplicable
    {
        /// <summary>
        /// Parameterless callback run when a button is pressed, before the popup closes.
        /// </summary>
        public delegate void ButtonCallback();  // ref. : https://msdn.microsoft.com/ko-kr/library/900fyy8e.aspx

        public Text titleText;
        public Text messageText;
        public Button okayButton;
        public Text okayButtonLabel;
        public ButtonCallback okayButtonCallback;
        public Button cancelButton;
        public Text cancelButtonLabel;
        public ButtonCallback cancelButtonCallback;

        void Awake()
        {
            Debug.Log("[DEBUG] Popup Awake");
            // FindObjectsOfType counts only active objects, so a new popup removes itself while
            // another is showing. Destroy only runs at the end of the frame; disabled now, it never
            // runs OnEnable or OnDisable, so the popup-opened flag stays with the one showing.
            if (FindObjectsOfType(GetType()).Length > 1)
            {
                enabled = false;
                Destroy(gameObject);
            }
        }

        void OnEnable()
        {
            Debug.Log("[DEBUG] Popup OnEnable");
            Singleton<BackButtonComponent>.Instance.SetPopupOpened(true);
        }

        void OnDisable()
        {
            Debug.Log("[DEBUG] Popup OnDisable");
            Singleton<BackButtonComponent>.Instance.SetPopupOpened(false);
        }

        /// <summary>
        /// One-button form with the cancel button hidden. If another popup is active when Awake
        /// runs, the instance returned here is already scheduled for destruction.
        /// </summary>
        public static PopupPanel OpenPopup(Canvas canvas, string title, string message, string okLabel, ButtonCallback ok)
        {
            GameObject popupPrefab = Resources.Load("Popup") as GameObject;
            GameObject popupObject = Instantiate(
                popupPrefab,
                new Vector3(0, 0, 0),
                Quaternion.identity,
                canvas.transform);

            RectTransform popupRectTransform = popupObject.GetComponent<RectTransform>();
            popupRectTransform.localPosition = new Vector3(0, 0);
            // Keeps the prefab's vertical offsets and insets the panel 40 units from the left and
            // right edges; with anchors stretched across the canvas, a 720-wide canvas gives a
            // 640-wide panel.
            popupRectTransform.offsetMax = new Vector2(-40, popupRectTransform.offsetMax.y);
            popupRectTransform.offsetMin = new Vector2(40, popupRectTransform.offsetMin.y);

            PopupPanel popup = popupObject.GetComponent<PopupPanel>();

            popup.name = "Popup";
            popup.SetTitle(title);
            popup.SetMessage(message);
            popup.HideNoButton();
            popup.SetYesButtonLabel(okLabel);
            popup.SetYesButtonCallback(ok);
            popup.Show();
            return popup;
        }

        /// <summary>
        /// Two-button form; it never calls ShowNoButton, so the cancel button shows only if the
        /// prefab has it active.
        /// </summary>
        public static PopupPanel OpenPopup(Canvas canvas, string title, string message, string yesLabel, string noLabel, ButtonCallback yes, ButtonCallback no)
        {
            GameObject popupPrefab = Resources.Load("Popup") as GameObject;
            GameObject popupObject = Instantiate(
                popupPrefab,
                new Vector3(0, 0, 0),
                Quaternion.identity,
                canvas.transform);

            RectTransform popupRectTransform = popupObject.GetComponent<RectTransform>();
            popupRectTransform.localPosition = new Vector3(0, 0);
            popupRectTransform.offsetMax = new Vector2(-40, popupRectTransform.offsetMax.y);
            popupRectTransform.offsetMin = new Vector2(40, popupRectTransform.offsetMin.y);

            PopupPanel popup = popupObject.GetComponent<PopupPanel>();

            popup.name = "Popup";
            popup.SetTitle(title);
            popup.SetMessage(message);
            popup.SetYesButtonLabel(yesLabel);
            popup.SetNoButtonLabel(noLabel);
            popup.SetYesButtonCallback(yes);
            popup.SetNoButtonCallback(no);
            popup.Show();
            return popup;
        }

        void Update()
        {
            // Escape closes directly without the cancel callback.
            if (Input.GetKeyDown("escape"))
            {
                Debug.Log("Escape");
                ClosePopup();
            }
        }

        void SetTitle(string title)
        {
            // A null or empty title falls back to the localized notice text, whereas an empty
            // message leaves the prefab's text in place.
            if (title != null && title.Length > 0)
            {
                titleText.text = title;
            }
            else
            {
                titleText.text = Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.NOTICE);
            }
        }

        void SetMessage(string message)
        {
            if (message != null && message.Length > 0)
            {
                messageText.text = message;
            }
        }

        void SetYesButtonLabel(string yesButtonLabel)
        {
            if (yesButtonLabel != null && yesButtonLabel.Length > 0)
            {
                okayButtonLabel.text = yesButtonLabel;
            }
            else
            {
                okayButtonLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.YES);
            }
        }

        void SetYesButtonCallback(ButtonCallback yesButtonCallback)
        {
            // A null callback keeps the current one rather than clearing it, so a fresh popup's
            // field stays null.
            if (yesButtonCallback != null)
            {
                okayButtonCallback = yesButtonCallback;
            }
        }

        void SetNoButtonLabel(string noButtonLabel)
        {
            if (noButtonLabel != null && noButtonLabel.Length > 0)
            {
                cancelButtonLabel.text = noButtonLabel;
            }
            else
            {
                cancelButtonLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.NO);
            }
        }

        void SetNoButtonCallback(ButtonCallback noButtonCallback)
        {
            if (noButtonCallback != null)
            {
                cancelButtonCallback = noButtonCallback;
            }
        }

        void ShowNoButton()
        {
            cancelButton.gameObject.SetActive(true);
        }

        void HideNoButton()
        {
            cancelButton.gameObject.SetActive(false);
        }

        void Show()
        {
            gameObject.SetActive(true);
        }

        public void ClosePopup()
        {
            // Clears the flag itself, and the disable in Hide also triggers OnDisable, which
            // clears it again; Hide makes the popup vanish at once since Destroy is deferred to
            // the end of the frame.
            Singleton<BackButtonComponent>.Instance.SetPopupOpened(false);
            Hide();
            Destroy(gameObject);
        }

        public bool CloasePopupByBackButton()
        {
            // Returns false and does nothing if the popup or any of its parents is inactive.
            if (gameObject.activeInHierarchy)
            {
                if (cancelButtonCallback != null)
                {
                    cancelButtonCallback();
                }
                ClosePopup();
                return true;
            }
            return false;
        }

        void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnClickOkayButton()
        {
            // The callback runs while this popup is still active, so a popup opened from inside it
            // finds two active instances in Awake and removes itself.
            if (okayButtonCallback != null)
            {
                okayButtonCallback();
            }
            ClosePopup();
        }

        public void OnClickCancelButton()
        {
            if (cancelButtonCallback != null)
            {
                cancelButtonCallback();
            }
            ClosePopup();
        }

        public void BeforeBackButtonEffect()
        {
            Singleton<BackButtonComponent>.Instance.ProccedBackButtonEffect();
        }

        public void ApplyBackButtonEffect()
        {
            // Closes without running the cancel callback.
            ClosePopup();
        }
    }
}
