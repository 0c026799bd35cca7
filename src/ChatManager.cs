/*
 * Drives the local chat box. Enter opens typing, and a second Enter sends the text the input field
 * stored on end-edit through the InGameController. Escape cancels. Incoming messages arrive
 * through AddMessageToChat, get censored and are added as prefab entries; the oldest entry is
 * dropped once the count passes maxMessages. The box stays fully visible while typing or for
 * chatDuration seconds after the last message, then fades. SetInGameController must be called
 * before anything is sent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour
{
    private InGameController controller;

    public GameObject chatEntryPrefab;
    public float chatDuration = 10;
    public int maxMessages = 10;

    [Header("Censoring")]
    public string[] censoredWords;
    private char[] specialChars = new char[] {'!','?' };

    [Header("Chat")]
    public CanvasGroup messageCanvas;
    public Transform messagesRoot;
    public TMP_InputField inputField;

    private float lastTimeMessaged;

    /// <summary>
    /// Filled only by the input field's end-edit listener. SendChatMessage reads this value, not
    /// inputField.text.
    /// </summary>
    private string currentMessage;
    private bool isTyping;

    // Start is called before the first frame update
    void Start()
    {
        inputField.onEndEdit.AddListener(GetTextFromInputField);

        inputField.resetOnDeActivation = true;

        // Starting one full duration in the past makes the chat begin hidden and already past its
        // fade time.
        lastTimeMessaged = -chatDuration;
        messageCanvas.alpha = 0;
    }

    // Update is called once per frame
    void Update()
    {
        GetInput();

        FadingChat();
    }

    private void GetInput()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (isTyping)
            {
                SendChatMessage();
            }
            else
            {
                ToggleTyping(true);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ToggleTyping(false);
        }
    }

    private void FadingChat()
    {
        if (Time.time >= lastTimeMessaged + chatDuration && !isTyping)
        {
            // A rate of 2 per second takes the alpha from 1 to 0 in half a second. Unscaled time
            // keeps the fade going when the time scale is zero.
            messageCanvas.alpha = Mathf.MoveTowards(messageCanvas.alpha, 0, 2 * Time.unscaledDeltaTime);
        }
        else
        {
            messageCanvas.alpha = 1;
        }
    }

    public void ToggleTyping(bool state)
    {
        isTyping = state;
        // Clearing the stored text on both open and close keeps a cancelled draft from being sent
        // later.
        currentMessage = "";
        inputField.text = "";

        if (isTyping)
        {
            inputField.Select();
        }
        else
        {
            inputField.DeactivateInputField();
            EventSystem.current.SetSelectedGameObject(null);
        }
    }


    public void SendChatMessage()
    {
        // Empty or whitespace-only text is not sent, but typing still closes.
        if (currentMessage.Trim().Length > 0)
        {
            controller.SendChatMessage(currentMessage);
        }

        ToggleTyping(false);
    }

    public void AddMessageToChat(string sender, string message)
    {
        lastTimeMessaged = Time.time;

        // Words are split on single spaces only. Each word is matched without its trailing '!' or
        // '?' and in lower case, so censoredWords entries must be lower case to match.
        string[] str = message.Split(' ');
        string censoredMessage = "";

        for (int i = 0; i < str.Length; i++)
        {
            string word = str[i];
            string specialCharTrimmed = word.TrimEnd(specialChars); 

            if (censoredWords.Contains(specialCharTrimmed.ToLower()))
            {
                for (int j = 0; j < word.Length; j++)
                {
                    char character = word[j];

                    // A matched word keeps its first letter and any '!' or '?'. With "word"
                    // listed, "Word!?" becomes "W***!?".
                    if(j == 0 || specialChars.Contains(character))
                    {
                        // Do nothing
                    }
                    else
                    {
                        character = '*';
                    }

                    censoredMessage += character;
                }
            }
            else
            {
                censoredMessage += word;
            }

            // Every word, the last included, is followed by a space.
            censoredMessage += " ";
        }

        message = censoredMessage;

        InstantiateMessage(sender, message);
    }

    private void InstantiateMessage(string sender, string message)
    {
        GameObject chatEntry = Instantiate(chatEntryPrefab, messagesRoot.position, Quaternion.identity);
        // Assigning the parent keeps the world transform, so the local scale is reset to one
        // afterwards to undo any scale change.
        chatEntry.transform.parent = messagesRoot;
        chatEntry.transform.localScale = Vector3.one;

        TextMeshProUGUI messageText = chatEntry.GetComponentInChildren<TextMeshProUGUI>();

        string color1 = "<color=\"yellow\">";
        string color2 = "<color=\"white\">";

        // Rich-text tags show the sender in yellow and the colon and message in white.
        messageText.text = color1 + sender + color2 + ": " + message;

        StartCoroutine(RefreshChatLayout());
    }

    private IEnumerator RefreshChatLayout()
    {
        // The child count includes the new entry, so at most one entry, the oldest, is removed for
        // each message. Destroy takes effect at the end of the frame.
        if(messagesRoot.transform.childCount > maxMessages)
        {
            Destroy(messagesRoot.transform.GetChild(0).gameObject);
        }

        VerticalLayoutGroup layoutGroup = messagesRoot.GetComponent<VerticalLayoutGroup >();
        layoutGroup.enabled = false;

        // Turning the layout group off and on after the frame ends makes it lay out the entries
        // again, now without the removed one.
        yield return new WaitForEndOfFrame();

        layoutGroup.enabled = true;
    }

    private void GetTextFromInputField(string text)
    {
        currentMessage = text;
    }

    public void SetInGameController(InGameController controller)
    {
        this.controller = controller;
    }

    public bool IsTyping()
    {
        return isTyping;
    }
}
