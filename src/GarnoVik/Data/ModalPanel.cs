using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GarnoVik.Data
{
    /// <summary>
    /// The prompt shown over everything else ("are you here?", disconnected, connection errors...): a
    /// title, a text and one button; a click on the button closes the prompt and runs the choice's action.
    /// Its parts are the children "Panel" (shown while a prompt is open), "Panel/Title", "Panel/Body",
    /// "Panel/Button" and "Panel/Button/Text".
    /// </summary>
    public class ModalPanel : Singleton<ModalPanel>
    {
        private GameObject panel;
        private TextMeshProUGUI titleText;
        private TextMeshProUGUI bodyText;
        private TextMeshProUGUI buttonText;
        private Button button;

        void Awake()
        {
            panel = transform.Find("Panel").gameObject;
            titleText = transform.Find("Panel/Title").GetComponent<TextMeshProUGUI>();
            bodyText = transform.Find("Panel/Body").GetComponent<TextMeshProUGUI>();
            button = transform.Find("Panel/Button").GetComponent<Button>();
            buttonText = transform.Find("Panel/Button/Text").GetComponent<TextMeshProUGUI>();
            panel.SetActive(false);
        }

        /// <summary>Shows the prompt; a new prompt replaces the one open.</summary>
        public void Choice(string title, string body, string buttonLabel, UnityAction onChoice)
        {
            titleText.text = title;
            bodyText.text = body;
            buttonText.text = buttonLabel;
            button.onClick.RemoveAllListeners();
            // Closed first, so the action may open the next prompt.
            button.onClick.AddListener(close);
            button.onClick.AddListener(onChoice);
            panel.SetActive(true);
        }

        private void close()
        {
            panel.SetActive(false);
        }
    }
}
