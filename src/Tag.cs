/*
 * Runs a networked infection-tag round on top of Mirror. Each player object carries its own Tag
 * component. The server drives the round from Update: once at least two ObjectStatus objects
 * exist, StartGame resets everyone and starts StartGameDelay. After `delay` seconds that coroutine
 * calls BeginGame, which infects one random player, and then DelayImmunity. Clients send the
 * TagPlayer and UpdatePlayerCount commands, and the server answers with ClientRpcs that rebuild
 * the player list, swap materials and sync the infected count. Each frame, the local player's own
 * tagged flag shows or hides the on-screen text and a red vignette.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;

public class Tag : NetworkBehaviour
{
    /// <summary>
    /// Resolved in Start from the object tagged "InfectedText", and shown only while the local
    /// player is tagged.
    /// </summary>
    public TMPro.TMP_Text infectedTextElement;

    /// <summary>
    /// True until DelayImmunity clears it 3 seconds after a round begins, and set back to true by
    /// EndGame.
    /// </summary>
    [SyncVar]
    private bool immunity = true;
    public Material infected;
    private bool isEndGameRunning = false;
    private bool gameStarting = false;
    /// <summary>
    /// Position in BeginGame's ObjectStatus array of the last player picked as first infected. The
    /// value -1 excludes nobody, so every player is eligible in the first round.
    /// </summary>
    private int lastInfectedIndex = -1;

    /// <summary>
    /// Seconds StartGameDelay waits before BeginGame. It is 1 for the first round, and EndGame
    /// raises it to 3 for every later round.
    /// </summary>
    private float delay = 1f;

    public Material Default;
    /// <summary>
    /// Latch so that one continuous contact tags at most once. OnCollisionEnter sets it, and
    /// OnCollisionExit with a "Player" object clears it.
    /// </summary>
    private bool tagRun = false;
    /// <summary>
    /// Each instance keeps its own copy of this list. The server adds to it through
    /// UpdatePlayerCount, and the RPCs overwrite the client copies wholesale.
    /// </summary>
    private List<NetworkIdentity> players = new List<NetworkIdentity>();
    [SyncVar]
    private List<NetworkIdentity> infectedPlayers = new List<NetworkIdentity>();
    private bool delayRunning = false;
    private bool gameRunning = false;
    public GameObject infectedTextObject;

    public PostProcessVolume volume;
    /// <summary>
    /// Vignette override plus the default values captured in Start, so that ResetVignette can
    /// restore the untinted look.
    /// </summary>
    private Vignette Vignette;
    private Color defaultColor;
    private float defaultIntensity;
    private float defaultSmoothness;
    [SerializeField]
    private ObjectStatus[] listofPlayers;


    [SyncVar]
    public int infectedCount = 0;

    /// <summary>
    /// Registers the owning identity through the UpdatePlayerCount command once this client starts.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        NetworkIdentity playerIdentity = this.GetComponentInParent<NetworkIdentity>();
        if (playerIdentity != null && !players.Contains(playerIdentity))
        {
            Debug.Log("Player added to the list.");
            UpdatePlayerCount(true, playerIdentity);
        }
    }

    /// <summary>
    /// Removes the owning identity from the server list when this client stops.
    /// </summary>
    public override void OnStopClient()
    {
        base.OnStopClient();

        NetworkIdentity playerIdentity = this.GetComponentInParent<NetworkIdentity>();
        if (playerIdentity != null && players.Contains(playerIdentity))
        {
            Debug.Log("Player removed from the list.");
            UpdatePlayerCount(false, playerIdentity);
        }
    }

    /// <summary>
    /// If no PostProcessVolume exists, this returns before reading the vignette defaults, so they
    /// stay at black and zero.
    /// </summary>
    void Start()
    {
        listofPlayers = FindObjectsByType<ObjectStatus>(FindObjectsSortMode.None);
        infectedTextObject = GameObject.FindGameObjectWithTag("InfectedText");
        infectedTextElement = infectedTextObject.GetComponent<TMPro.TMP_Text>();
        if (volume == null)
        {
            volume = FindObjectOfType<PostProcessVolume>();
            if (volume == null)
            {
                Debug.LogError("PostProcessVolume not found in the scene.");
                return;
            }
        }
        if (volume.profile.TryGetSettings(out Vignette))
        {
            defaultColor = Vignette.color.value;
            defaultIntensity = Vignette.intensity.value;
            defaultSmoothness = Vignette.smoothness.value;
        }
    }

    /// <summary>
    /// Registration and the vignette run on every peer. Start checks, infection counting and the
    /// end check run only on the server.
    /// </summary>
    void Update()
    {
        if (isServer)
        {
            listofPlayers = FindObjectsByType<ObjectStatus>(FindObjectsSortMode.None);
        }

        // Example: with three ObjectStatus objects but only two registered identities, the scan
        // registers the missing one.
        if (listofPlayers.Length > players.Count)
        {
            ObjectStatus[] objectStatus = FindObjectsOfType<ObjectStatus>();
            foreach (var obj in objectStatus)
            {
                NetworkIdentity playerIdentity = obj.GetComponent<NetworkIdentity>();
                if (playerIdentity != null && !players.Contains(playerIdentity))
                {
                    UpdatePlayerCount(true, playerIdentity);
                }
            }
        }

        infectedText();//runs tint
        // A client returns here before touching round state, so only the server sets gameStarting
        // and calls StartGame.
        if (!gameRunning && !gameStarting && FindObjectsOfType<ObjectStatus>().Length >= 2)
        {
            Debug.Log("StartGame() should be triggered");
            if (!isServer) return;
            gameStarting = true;
            StartGame();
        }
        if (!isServer) return;
        CheckForInfected();
        // Ends a running round once the count has dropped to zero.
        if (infectedCount == 0 && gameRunning && !isEndGameRunning)
        {
            if (!isServer) return;
            EndGame();
        }

    }

    IEnumerator DelayImmunity(float delaySecs)
    {
        yield return new WaitForSeconds(delaySecs);
        immunity = false;
    }

    /// <summary>
    /// Polls Time.time each frame instead of one WaitForSeconds, logging the remaining time. The
    /// delayRunning guard stops this instance from running two countdowns at once.
    /// </summary>
    IEnumerator StartGameDelay()
    {
        if (!isServer || delayRunning) yield break;
        delayRunning = true;
        Debug.Log("Starting game...");
        float startTime = Time.time;
        while (Time.time - startTime < delay)
        {
            float remainingTime = delay - (Time.time - startTime);
            Debug.Log("Remaining time: " + remainingTime);
            yield return null; // Wait until the next frame to re-evaluate
        }
        Debug.Log("StartGameDelay() completed, calling BeginGame()");
        // Immunity is cleared 3 seconds after BeginGame returns, whether or not BeginGame actually
        // started the round.
        BeginGame();
        delayRunning = false;
        StartCoroutine(DelayImmunity(3f));
    }

    /// <summary>
    /// Resets flags and materials before the countdown, so the new round starts from a clean state.
    /// </summary>
    void StartGame()
    {
        Debug.Log("StartGame() called");
        if (gameRunning) return;
        gameStarting = true;
        ResetAllPlayers();
        StartCoroutine(StartGameDelay());
    }

    /// <summary>
    /// The local ObjectStatus array hides the `players` identity field for the rest of this method.
    /// </summary>
    void BeginGame()
    {
        if (!isServer || gameRunning) return;
        Debug.Log("BeginGame() called");

        ObjectStatus[] players = FindObjectsOfType<ObjectStatus>();
        if (players.Length < 2)
        {
            Debug.LogWarning("Not enough players to start the game.");
            gameStarting = false;
            return;
        }

        // gameRunning and a count of 1 are set before the early return below, so instances that
        // skip the pick still treat the round as running.
        gameRunning = true;
        infectedCount = 1;

        // Every player's Tag runs this on the server; only the first of them picks the infected.
        if (players.Any(p => p.tagged))
        {
            gameStarting = false;
            return;
        }

        // Shuffles the players, then drops whoever sat at lastInfectedIndex. Example: with [A,B,C]
        // and lastInfectedIndex 1, B is excluded and the pick comes from A and C.
        System.Random rng = new System.Random();
        List<ObjectStatus> shuffledPlayers = players.OrderBy(p => rng.Next()).ToList();

        List<ObjectStatus> validPlayers = shuffledPlayers.Where(p => (System.Array.IndexOf(players, p) != lastInfectedIndex)).ToList();

        if (validPlayers.Count == 0)
        {
            Debug.LogWarning("No valid players to infect. Selecting randomly.");
            validPlayers = new List<ObjectStatus>(shuffledPlayers);
        }

        // The integer overload of Random.Range excludes its maximum, so the index falls in
        // 0..Count-1.
        int infectedIndex = UnityEngine.Random.Range(0, validPlayers.Count);
        ObjectStatus selectedPlayer = validPlayers[infectedIndex];
        lastInfectedIndex = System.Array.IndexOf(players, selectedPlayer);

        Debug.Log("Selected infected player: " + selectedPlayer.gameObject.name);
        updateInitialInfected(selectedPlayer.GetComponent<NetworkIdentity>());

        gameStarting = false;
        Debug.Log("Game started.");
    }

    // Method to end the game
    void EndGame()
    {
        if (!isServer) return;

        isEndGameRunning = true;
        gameRunning = false;
        infectedCount = 0;
        UpdateInfectedCount(0);
        Debug.Log("infected count = 0 (endgame)");
        delay = 3f;
        Debug.Log("Ending game...");
        ResetAllPlayers();
        immunity = true;
    }

    /// <summary>
    /// Reapplies the red vignette every frame while tagged (red 0.8, intensity 0.4, smoothness
    /// 0.5). Otherwise it hides the text and restores the captured defaults.
    /// </summary>
    void infectedText()
    {
        if (!isLocalPlayer) return;
        if (gameObject.GetComponentInParent<ObjectStatus>().tagged)
        {
            infectedTextElement.gameObject.SetActive(true);
            if (volume.profile.TryGetSettings(out Vignette))
            {
                Vignette.color.value = new Color(0.8f, 0f, 0f, 1f);
                Vignette.intensity.value = 0.4f;
                Vignette.smoothness.value = 0.5f;
            }
        }
        else
        {
            infectedTextElement.gameObject.SetActive(false);
            ResetVignette();
        }
    }

    void ResetVignette()
    {
        if (!isLocalPlayer) return;
        if (volume == null)
        {
            return;
        }

        if (volume.profile.TryGetSettings(out Vignette))
        {
            Vignette.color.value = defaultColor;
            Vignette.intensity.value = defaultIntensity;
            Vignette.smoothness.value = defaultSmoothness;
        }
    }

    /// <summary>
    /// Only the local player's instance, and only while tagged, sends TagPlayer on touching a
    /// "Player" object. The server checks both conditions again.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (!isLocalPlayer) return;
        NetworkIdentity player = this.GetComponentInParent<NetworkIdentity>();
        ObjectStatus playerStatus = player.GetComponent<ObjectStatus>();

        if (player == null)
        {
            Debug.Log("player null");
        }
        if (playerStatus == null)
        {
            Debug.Log("playerStatus null");
        }

        if (playerStatus != null)
        {
            Debug.Log("playerStatus found: " + playerStatus);
            Debug.Log("Tagged: " + playerStatus.tagged);
        }
        if (player != null)
        {
            Debug.Log("player found: " + player);
        }

        if (collision.gameObject.CompareTag("Player") && !tagRun && playerStatus.tagged)
        {
            Debug.Log("Tagged player: " + collision.gameObject.name);
            // Uses the root's NetworkIdentity, because the collider hit may sit on a child of the
            // player.
            NetworkIdentity parentIdentity = collision.transform.root.GetComponent<NetworkIdentity>();
            if (parentIdentity != null)
            {
                TagPlayer(parentIdentity);
            }
            tagRun = true;
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (!isLocalPlayer) return;
        if (collision.gameObject.CompareTag("Player"))
        {
            tagRun = false;
        }
    }

    /// <summary>
    /// Adds each tagged registered player not already listed, then sets the count to the list size.
    /// Example: with three players all tagged, allTagged is true and the count is 3, so the round
    /// ends.
    /// </summary>
    void CheckForInfected()
    {
        bool allTagged = FindObjectsOfType<ObjectStatus>().All(objectStatus => objectStatus.tagged);
        Debug.Log("All objects tagged: " + allTagged);

        foreach (var player in players)
        {
            ObjectStatus playerStatus = player.GetComponent<ObjectStatus>();
            if (playerStatus != null && playerStatus.tagged && !infectedPlayers.Contains(player))
            {
                infectedPlayers.Add(player);
            }
        }
        infectedCount = infectedPlayers.Count;

        Debug.Log("Checked for infected players. Infected count: " + infectedCount);
        if (allTagged && infectedCount != 0 && isServer)
        {
            EndGame();
            gameRunning = false;
        }
    }

    /// <summary>
    /// Sets the flag and the infected material locally on the server, then sends updateInfected so
    /// clients swap the material too. The SkinnedMeshRenderer is expected on child 0.
    /// </summary>
    void updateInitialInfected(NetworkIdentity infectedPlayer)
    {
        ObjectStatus playerStatus = infectedPlayer.GetComponent<ObjectStatus>();
        GameObject objectChild = infectedPlayer.gameObject.transform.GetChild(0).gameObject;
        playerStatus.tagged = true;
        objectChild.GetComponent<SkinnedMeshRenderer>().material = infected;
        updateInfected(playerStatus.tagged, infectedPlayer);
        Debug.Log("Initial infected player updated.");
        Debug.Log(infectedPlayers);
    }

    /// <summary>
    /// Needs no authority, so any client's instance can register itself. The server edits its list
    /// and then broadcasts the whole array.
    /// </summary>
    [Command(requiresAuthority = false)]
    void UpdatePlayerCount(bool up, NetworkIdentity player)
    {
        if (up)
        {
            if (!players.Contains(player)) players.Add(player);
        }
        else
        {
            players.Remove(player);
        }

        UpdatePlayerCountRPC(players.ToArray());
    }

    [ClientRpc]
    void UpdatePlayerCountRPC(NetworkIdentity[] updatedPlayers)
    {
        players.Clear();
        players.AddRange(updatedPlayers);
        Debug.Log("Player list updated. Current players: " + players.Count);
    }

    [ClientRpc]
    void updateInfected(bool tagged, NetworkIdentity infectedPlayerOBJ)
    {
        if (tagged)
        {
            GameObject playerchild = infectedPlayerOBJ.gameObject.transform.GetChild(0).gameObject;
            Debug.Log("Player tagged!");
            playerchild.GetComponent<SkinnedMeshRenderer>().material = infected;
        }
    }

    /// <summary>
    /// Only the owning client can call this. The server re-checks that the tagger is tagged and the
    /// target is not, so a repeated command for the same target does not count twice.
    /// </summary>
    [Command]
    void TagPlayer(NetworkIdentity parentIdentity)
    {
        if (parentIdentity == null) return;
        ObjectStatus taggerStatus = this.GetComponentInParent<ObjectStatus>();
        if (taggerStatus == null || !taggerStatus.tagged) return;
        ObjectStatus parentPlayer = parentIdentity.GetComponent<ObjectStatus>();
        if (parentPlayer != null && !parentPlayer.tagged)
        {
            parentPlayer.tagged = true;
            infectedCount += 1;
            Debug.Log("infected count + 1 (tagplayer)");
            RpcTagPlayer(parentIdentity);
            infectedPlayers.Add(parentIdentity);
            UpdateInfectedCount(infectedCount);
        }
    }

    /// <summary>
    /// Pushes the server's count to clients after a tag or when the round ends.
    /// </summary>
    [ClientRpc]
    void UpdateInfectedCount(int count)
    {
        infectedCount = count;
        Debug.Log("Infected count updated: " + infectedCount);
    }

    /// <summary>
    /// On a client, applies the material, flag, count and list entry only if the target is still
    /// untagged. On a host, where the server already set the flag, the guard skips a second
    /// increment.
    /// </summary>
    [ClientRpc]
    void RpcTagPlayer(NetworkIdentity parentIdentity)
    {
        if (!parentIdentity) return;
        ObjectStatus parentPlayer = parentIdentity.GetComponent<ObjectStatus>();
        if (!parentPlayer.tagged)
        {
            GameObject objectChild = parentIdentity.gameObject.transform.GetChild(0).gameObject;
            objectChild.GetComponent<SkinnedMeshRenderer>().material = infected;
            parentPlayer.tagged = true;
            infectedCount += 1;
            Debug.Log("infected count + 1 (rpctagplayer)");
            infectedPlayers.Add(parentIdentity);
            Debug.Log(infectedPlayers);
        }
    }

    /// <summary>
    /// The server clears tagged flags itself only when everyone is tagged and no round is running.
    /// RpcResetAllPlayers then clears the flag and material of every listed player on the clients.
    /// </summary>
    void ResetAllPlayers()
    {
        if (!isServer) return;

        // Synchronize player list to clients
        UpdatePlayerCountRPC(players.ToArray());
        infectedPlayers.Clear();
        infectedCount = 0;

        ObjectStatus[] objectStatus = FindObjectsOfType<ObjectStatus>();
        bool allTagged = objectStatus.All(objectStatus => objectStatus.tagged);
        
        if (allTagged && !gameRunning)
        {
            foreach (var player in objectStatus)
            {
                player.tagged = false;
            }
        }

        RpcResetAllPlayers(players.ToArray());
    }

    [ClientRpc]
    void RpcResetAllPlayers(NetworkIdentity[] updatedPlayers)
    {
        players.Clear();
        players.AddRange(updatedPlayers);
        foreach (NetworkIdentity player in players)
        {
            ResetPlayerOnClient(player);
        }
        ObjectStatus[] objectStatus = FindObjectsOfType<ObjectStatus>();
        bool allTagged = objectStatus.All(objectStatus => objectStatus.tagged);

        if (allTagged && !gameRunning)
        {
            foreach (var player in objectStatus)
            {
                player.tagged = false;
            }
        }

        Debug.Log("(Client) All players reset.");
    }

    /// <summary>
    /// Restores the Default material on child 0's SkinnedMeshRenderer and clears the tagged flag.
    /// </summary>
    void ResetPlayerOnClient(NetworkIdentity player)
    {
        // Reset player status
        ObjectStatus playerStatus = player.GetComponent<ObjectStatus>();
        if (playerStatus != null)
        {
            playerStatus.tagged = false;
        }

        // Reset material
        GameObject playerChild = player.gameObject.transform.GetChild(0).gameObject;
        if (playerChild != null)
        {
            playerChild.GetComponent<SkinnedMeshRenderer>().material = Default;
        }
    }
}
