/*
 * Shows text messages in one panel that hides itself after a timed delay, with messages from the
 * server arriving through the OnServerMessage event and staying up longer than local ones. Each
 * new message restarts the timer, so only the latest message's duration counts. A low-priority
 * flag lets a later message replace a low-priority one but keeps a low-priority message from
 * covering a normal message still on screen.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Networkshared.Packets.ServerClient;
using Renredor.Client.PacketHandlers;
using TMPro;

public class DebugManager : Singleton<DebugManager>
{

    [Header("Debug Panel Configuration")]
    [SerializeField] private GameObject debugPanel;
    [SerializeField] private TextMeshProUGUI messageText;

    [Header("Timer Configuration")]
    [SerializeField] private float displayDuration = 3.0f;
    [SerializeField] private float serverMessageDuration = 10.0f;

    private Coroutine displayCoroutine;
    private bool showingLowPriority = false;



    private void Start()
    {
        CheckAndHideDebugPanel();
        ClearMessage();
    }

    private void OnEnable()
    {
        OnServerMessageHandler.OnServerMessage += ShowServerMessage;
    }

    private void OnDisable()
    {
        OnServerMessageHandler.OnServerMessage -= ShowServerMessage;
    }

    //show with serverMessageDuration
    private void ShowServerMessage(Net_OnServerMessage message)
    {
        ShowMessage(message.Message, serverMessageDuration);
    }

    // Usage DebugManager.Instance.ShowMessage(string message);
    public void ShowMessage(string errorMessage)
    {
        ShowMessage(errorMessage, displayDuration);
    }

    public void ShowMessage(string errorMessage, float duration)
    {
        // Cleared first so every message counts as normal priority; ShowLowPriorityMessage sets it
        // back to true after this call returns.
        showingLowPriority = false;
        OpenDebugPanel(true);

        string fullMessage = errorMessage ?? "";
        messageText.text = fullMessage;

        // Stopping the old timer keeps it from hiding this newer message early: a 10 s server
        // message followed 8 s later by a 3 s message hides at 11 s, not at 10 s.
        if (displayCoroutine != null)
        {
            StopCoroutine(displayCoroutine);
        }

        displayCoroutine = StartCoroutine(WaitAndClosePanel(duration));
    }

    //show a message only when no other message is on screen
    public void ShowLowPriorityMessage(string message)
    {
        // Skips only while a normal message is visible; an inactive panel or another low-priority
        // message on screen lets this one through.
        if (debugPanel.activeSelf && !showingLowPriority)
        {
            Debug.Log("Aviso no enseñado porque hay otro mensaje a la vista: " + message);
            return;
        }
        ShowMessage(message, displayDuration);
        showingLowPriority = true;
    }

    private void OpenDebugPanel(bool state)
    {
        debugPanel.SetActive(state);
    }

    private void ClearMessage()
    {
        messageText.text = string.Empty;
        OpenDebugPanel(false);
    }

    private IEnumerator WaitAndClosePanel(float duration)
    {
        yield return new WaitForSeconds(duration);
        // The flag is left as it was, but with the panel now inactive the next low-priority
        // message still passes the check.
        ClearMessage();
    }

    private void CheckAndHideDebugPanel()
    {
        if (debugPanel.activeSelf)
        {
            OpenDebugPanel(false);
        }
    }
}
