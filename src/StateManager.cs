/*
 * Keeps game-wide state in a single instance that survives scene loads: a counted pause over
 * Time.timeScale, the saved win flag, the hard-mode choice, and the death and victory sequences.
 * On death it stores the player, runs a camera pan, hides the listed objects and spawns the escape
 * scene; that scene's spirit reports OnVictory, which hands the essence back and respawns the
 * player. Victory saves the win, plays an optional effect and then starts the closing interlude.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StateManager : MonoBehaviour
{
    public int EscapeDifficulty { get; private set; }

    [SerializeField] private GameObject escapePrefab;
    [SerializeField] private InterludeController interlude;

    GameObject escapePrefabInstance;

    [SerializeField] private GameObject gameEndEffect;
    [SerializeField] private GameObject[] toDisable;

    public static StateManager Instance { get; private set; }
    public bool HardMode { get; internal set; }
    public bool HasWon { get; internal set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // A later copy from a reloaded scene passes its scene-bound references and its pause
            // count to the surviving instance, then destroys itself.
            Instance.toDisable = toDisable;
            Instance.timesPaused = timesPaused;
            Instance.interlude = interlude;
            Instance.gameEndEffect = gameEndEffect;
            Destroy(gameObject);
        }
        else
        {
            HasWon = PlayerPrefs.HasKey("WonGame");   
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // The methods are bound by name as strings, so renaming StartVictory or ClearData
            // means updating these calls too.
            IngameDebugConsole.DebugLogConsole.AddCommandInstance("win", "Ends the game in player victory.", "StartVictory", this);
            IngameDebugConsole.DebugLogConsole.AddCommandInstance("clearData", "Erases all stored data.", "ClearData", this);
        }
    }

    int timesPaused;
    public void Pause()
    {
        Debug.Log("pause");
        timesPaused++;
        Time.timeScale = 0;
    }

    public void UnPause()
    {
        timesPaused--;
        // Time stays frozen until every Pause has a matching UnPause: two pauses and one unpause
        // leave the count at 1 and timeScale at 0.
        if (timesPaused <= 0)
        {
            Time.timeScale = 1;
        }
    }

    private bool firstPlayerDeath = true;
    public void FirstPlayerAscension()
    {
        interlude.StartAscensionInterlude();
    }

    PlayerController player;
    Beast playerBeast;
    public async void OnPlayerDeath(Beast playerBeast, PlayerController player, Beast killer)
    {
        player.gameObject.SetActive(false);
        this.player = player;
        this.playerBeast = playerBeast;
        // The killer's tier sets how hard the escape is.
        EscapeDifficulty = killer.Tier;

        await killer.gameObject.AddComponent<PanCameraTo>().StartAnimation(4f, 1f);
        foreach (GameObject g in toDisable) g.SetActive(false);

        escapePrefabInstance = Instantiate(escapePrefab, new Vector3(2000, 2000, 0), Quaternion.identity);
        SpiritController spirit = FindObjectOfType<SpiritController>();
        spirit.Essence = playerBeast.EssencePoints;
        // The handler reads spirit.Essence when victory fires, so essence gained or lost during
        // the escape carries over to the player.
        spirit.OnVictory += (s, data) => ResumeMainGame(spirit.Essence);

        if (!firstPlayerDeath) return;
        interlude.StartFirstDeathInterlude();
        firstPlayerDeath = false;
    }

    private void ResumeMainGame(int essence)
    {
        Destroy(escapePrefabInstance);
        foreach (GameObject d in toDisable) d.SetActive(true);

        playerBeast.EssencePoints = essence;
        player.StartRespawn();
    }

    public async void StartVictory()
    {
        player = FindObjectOfType<PlayerController>();
        HasWon = true;
        PlayerPrefs.SetInt("WonGame", 1);
        PlayerPrefs.Save();
        if(gameEndEffect != null)
        {
            print(gameEndEffect);
            print(player);
            Instantiate(gameEndEffect, player.transform.position, Quaternion.identity);
            await Awaiters.Seconds(8f);
        }
        interlude.StartVictoryInterlude();
    }
    public void ClearData()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}
