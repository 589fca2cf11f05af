/*
 * Drives the menu flow of a Mirror networked game. It switches between the main menu, settings,
 * the multiplayer choice panel and the in-game player UI, and between a menu camera and the local
 * player's camera. Start sets what is visible first and wires the buttons. Update then polls the
 * client connection every frame and looks for the local player's camera until it finds one. It
 * also handles Escape and advances the camera glide. PlayGame and ShowMainMenu are the two sides
 * of the isPaused flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;

public class mainMenu : MonoBehaviour
{
    public Button startButton;
    public Button quitButton;
    public Button settingsButton;
    public Button backButton;
    public Button joinButton;
    public Button createButton;
    public Button createGame;
    public Button joinGame;
    public Slider sensitivitySlider;
    public GameObject sensitivityText;
    public Canvas canvas;
    public Canvas playerUI;
    public Canvas settingsUI;
    public Canvas multiplayerUI;
    public GameObject lobbyListMenu;

    public Camera menuCamera;  // Assign this via the Inspector
    public Camera playerCamera; // The local player's camera, found at runtime

    private Vector3 targetPosition; // Target position for smooth movement
    private bool movingCamera = false; // Flag to track animation
    public Button exitButton;

    public bool isPaused = true;
    private float moveSpeed = 20f; // Speed of camera movement

    /// <summary>
    /// Looks up the NetworkIdentity on this same GameObject each time it is read.
    /// </summary>
    private bool isLocalPlayer
    {
        get
        {
            return GetComponent<NetworkIdentity>().isLocalPlayer;
        }
    }
  
    
    void Start()
    {
        createGame.gameObject.SetActive(false);
        joinGame.gameObject.SetActive(false);
        settingsUI.enabled = false;
        multiplayerUI.enabled = false;

        canvas.enabled = true; // Show the main menu initially
        playerUI.enabled = false; // Hide the player UI initially

        // Call functions when buttons are clicked
        startButton.onClick.AddListener(multiplayerChoose);
        quitButton.onClick.AddListener(QuitGame);

        // Show/Hide settings menu
        settingsButton.onClick.AddListener(ShowSettingsMenu);
        backButton.onClick.AddListener(HideSettingsMenu);


        // Initialize cameras
        menuCamera.enabled = true; // Start with the menu camera
        playerCamera.enabled = false; // Start with the player camera off
        isPaused = true; // Start in a paused state
    }

    void Update(){
        // The settings button exists only while the client is connected.
        settingsButton.gameObject.SetActive(NetworkClient.isConnected);

        // Only the exit button's local y changes, to -12.57 when disconnected and -78.1 when
        // connected; x and z are kept.
        if(!NetworkClient.isConnected){
            var exitPosition = exitButton.GetComponent<Transform>();
            Vector3 vertical = exitPosition.localPosition;
            vertical.y = -12.57f;
            exitPosition.localPosition = vertical;
        }else{
            var exitPosition = exitButton.GetComponent<Transform>();
            Vector3 vertical = exitPosition.localPosition;
            vertical.y = -78.1f;
            exitPosition.localPosition = vertical;
        }

        // While playing, the multiplayer panel and lobby list are forced hidden every frame.
        if(!isPaused){
            multiplayerUI.enabled = false;
            lobbyListMenu.SetActive(false);
        }
        
        // This is retried every frame until a MainCamera-tagged object under the local player is
        // found.
        if(!cameraAssigned){
            AssignPlayerCamera();
        }

        // The joined latch lets this enable the player camera only once, the first frame
        // steamlobby.joined is true.
        if(steamlobby.joined && !joined){
            playerCamera.enabled = true;
            joined = true;
        }

        if(sensitivityText != null){
            // F0 rounds the slider to a whole number, so 3.6 shows as "4".
            sensitivityText.GetComponent<TextMeshProUGUI>().text = sensitivitySlider.value.ToString("F0");
        }else{
            Debug.LogWarning("sensitivityText is not assigned!");
        }
        
        // Escape opens the menu only during play; while paused it does nothing here.
        if (Input.GetKeyDown(KeyCode.Escape) && !isPaused)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None; // Show mouse when in menu
            ShowMainMenu();
        }

        if (movingCamera)
        {
            // Each frame moves at most moveSpeed * deltaTime, so at 60 fps that is 20 * 0.0167,
            // about 0.33 units. The 20-unit rise set by ShowMainMenu therefore takes about one
            // second.
            menuCamera.transform.position = Vector3.MoveTowards(menuCamera.transform.position, targetPosition, moveSpeed * Time.deltaTime);
            // Stops once within 0.1 units, so the camera may rest just short of the target.
            if (Vector3.Distance(menuCamera.transform.position, targetPosition) < 0.1f)
            {
                movingCamera = false;
            }
        }
    }

    bool cameraAssigned = false;
    public steamlobby steamlobby;
    private bool joined;

    public void AssignPlayerCamera()
    {
        if (!cameraAssigned)
        {
            // GetComponentInParent lets the camera be a child of the networked player object. The
            // first local-player match with a Camera wins, and the game is left paused with the
            // main menu shown.
            GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
            foreach (var camera in cameras)
            {
                var identity = camera.GetComponentInParent<NetworkIdentity>();
                if (identity != null)
                {
                    if (identity.isLocalPlayer)
                    {
                        playerCamera = camera.GetComponent<Camera>();
                        if (playerCamera != null)
                        {
                            Debug.Log("Player Camera Assigned");
                            playerCamera.enabled = true;
                            cameraAssigned = true;
                            isPaused = true;
                            canvas.enabled = true;
                            multiplayerUI.enabled = false;
                            break;
                        }
                        else
                        {
                            // The loop keeps searching the remaining tagged objects.
                            Debug.LogError("No Camera component found on the camera object.");
                        }
                    }
                }
            }
        }
    }

    public void multiplayerChoose(){
        // With networking already running, play starts directly with a hidden, locked cursor.
        // Otherwise the multiplayer panel replaces the main menu.
        if(NetworkManager.singleton.isNetworkActive){
            PlayGame(false);
        }else{
            multiplayerUI.enabled = true;
            canvas.enabled = false;
            // These listeners are added on each call here rather than once in Start.
            createButton.onClick.AddListener(() => displayInputFields(true));
            joinButton.onClick.AddListener(() => displayInputFields(false));
        }
    }

    /// <summary>
    /// Exactly one of createGame and joinGame is shown; true picks createGame.
    /// </summary>
    private void displayInputFields(bool create){
        if(create){
            joinGame.gameObject.SetActive(false);
            createGame.gameObject.SetActive(true);
        }else{
            createGame.gameObject.SetActive(false);
            joinGame.gameObject.SetActive(true);
        }
    }

    public void PlayGame(bool visible)
    {
        canvas.enabled = false; // Hide the main menu
        playerUI.enabled = true; // Show the player UI

        // With visible false the cursor is hidden and locked for play; with true it stays free.
        if(!visible){
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked; // Lock the cursor
        }else{
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        playerCamera.enabled = true;
        menuCamera.enabled = false;
        isPaused = false; // Start the game
    }

    public void QuitGame()
    {
        Application.Quit();
    }

   public void ShowMainMenu()
    {
        canvas.enabled = true; // Show the main menu
        playerUI.enabled = false; // Hide the player UI

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        // This reads playerCamera, so it needs a player camera assigned by AssignPlayerCamera or
        // in the Inspector.
        playerCamera.enabled = false;
        menuCamera.enabled = true;
        isPaused = true; // Pause the game

        // Move the menu camera up 2 units from the player
        menuCamera.transform.position = playerCamera.transform.position + Vector3.up * 2f;
        targetPosition = menuCamera.transform.position + Vector3.up * 20f; // Move up
        movingCamera = true;
    }

    public void ShowSettingsMenu()
    {
        // Settings replaces the main menu, and HideSettingsMenu swaps the two back.
        settingsUI.enabled = true;  // Only show settings UI
        canvas.enabled = false;     // Hide main menu
    }

    public void HideSettingsMenu()
    {
        settingsUI.enabled = false; 
        canvas.enabled = true;  // Show main menu again
    }
}
