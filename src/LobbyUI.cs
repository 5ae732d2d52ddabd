/*
 * Shows the lobby's player count and countdown by subscribing in Start to the events of the
 * LobbySystem singleton, which must already have set its Instance in Awake. The countdown label
 * stays hidden until the countdown starts.
 */
using UnityEngine;
using TMPro;

public class LobbyUI : MonoBehaviour
{
    public static LobbyUI Instance;
    [Header("UI Elements")]
    [SerializeField] private TMP_Text playersReadyText;
    [SerializeField] private TMP_Text countdownText;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        countdownText.gameObject.SetActive(false);
        if (LobbySystem.Instance != null)
        {
            LobbySystem.Instance.OnLobbyUpdated += UpdatePlayerCount;
            LobbySystem.Instance.OnCountdownStarted += ShowCountdownUI;
            LobbySystem.Instance.OnCountdownTick += UpdateCountdown;
        }
        else
        {
            Debug.LogWarning("[LobbyUI] LobbySystem.Instance is null — UI won't update");
        }
    }

    void UpdatePlayerCount(int current, int max)
    {
        playersReadyText.text = $"Players Ready {current}/{max}";
    }

    void ShowCountdownUI()
    {
        countdownText.gameObject.SetActive(true);
    }

    void UpdateCountdown(float secondsLeft)
    {
        // Rounds up, so a fractional countdownTime such as 7.5 shows 8 first, then 7 and 6.
        countdownText.text = $"Starting in: {Mathf.CeilToInt(secondsLeft)}";
    }
}
