// The start: does what Unity would do. It builds the menu scene and its prefabs in code, wires what the
// Inspector would hold, builds "gameScene" when it loads, and turns typed commands into devices and frames.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Object = UnityEngine.Object;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Example
{
    /// <summary>
    /// Made once in Build and handed by BuildPlayer to Tag, PlayerColor and InfectedGrapple, so
    /// Build must set them before BuildPlayer runs.
    /// </summary>
    static Material defaultMaterial, infectedMaterial, highlightMaterial;
    /// <summary>
    /// Parent of every template: the player, the lobby row and the gameScene prefabs. It is made
    /// inactive so the templates stay out of play, and Find skips anything under it.
    /// </summary>
    static Transform prefabs;

    public static void Main()
    {
        // Build comes first because every command looks up objects that Build made.
        Build();
        Run(Console.In);
    }

    // The menu scene, its prefabs and the level.
    public static void Build()
    {
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        defaultMaterial = new Material("Default");
        infectedMaterial = new Material("Infected") { color = new Color(0.2f, 0.8f, 0.2f) };
        highlightMaterial = new Material("Highlight");

        var menuCamera = Make<Camera>("MenuCamera", null);
        menuCamera.transform.position = new Vector3(0, 10, -20);

        var canvas = Make<Canvas>("MainMenuCanvas", null);
        var start = Make<Button>("StartButton", canvas.transform);
        var quit = Make<Button>("QuitButton", canvas.transform);
        var settingsButton = Make<Button>("SettingsButton", canvas.transform);
        var playerUI = Make<Canvas>("PlayerUI", null);
        var fps = Make<FPSCounter>("FPSText", playerUI.transform);
        fps.fpsText = fps.gameObject.AddComponent<TextMeshProUGUI>();
        var infectedText = Make<TextMeshProUGUI>("InfectedText", playerUI.transform);
        infectedText.tag = "InfectedText";
        infectedText.text = "INFECTED";

        var settingsUI = Make<Canvas>("SettingsUI", null);
        var back = Make<Button>("BackButton", settingsUI.transform);
        var sensitivity = Make<Slider>("SensitivitySlider", settingsUI.transform);
        sensitivity.tag = "sensitivitySlider";
        // maxValue is raised before value is set because a Slider clamps value to its range, and
        // the default range of 0 to 1 would turn 10 into 1.
        sensitivity.maxValue = 100;
        sensitivity.value = 10;
        var sensitivityText = Make<TextMeshProUGUI>("SensitivityText", settingsUI.transform);
        var colorSetting = Make<ColorSetting>("ColorSettings", settingsUI.transform);
        colorSetting.settingsR = Make<TMP_InputField>("ColorR", settingsUI.transform);
        colorSetting.settingsG = Make<TMP_InputField>("ColorG", settingsUI.transform);
        colorSetting.settingsB = Make<TMP_InputField>("ColorB", settingsUI.transform);
        var music = Make<MusicControl>("MusicSettings", settingsUI.transform);
        music.musicSlider = Make<Slider>("MusicSlider", settingsUI.transform);
        // 0.5 already fits the default range of 0 to 1, so this slider needs no range set.
        music.musicSlider.value = 0.5f;
        music.volumeText = Make<TextMeshProUGUI>("VolumeText", settingsUI.transform);
        music.colorSetting = colorSetting;

        var multiplayerUI = Make<Canvas>("MultiplayerUI", null);
        var create = Make<Button>("CreateButton", multiplayerUI.transform);
        var join = Make<Button>("JoinButton", multiplayerUI.transform);
        var host = Make<Button>("HostButton", multiplayerUI.transform);
        var lobbies = Make<Button>("LobbiesButton", multiplayerUI.transform);
        var loading = Make<TextMeshProUGUI>("Loading", null);
        loading.text = "Loading...";
        // Starts hidden; steamlobby.OnLobbyEntered hides it again once a lobby is entered.
        loading.enabled = false;

        var lobbyMenu = new GameObject("LobbiesMenu");
        var lobbyBack = Make<Button>("LobbiesBackButton", lobbyMenu.transform);
        var content = new GameObject("LobbyListContent");
        content.transform.SetParent(lobbyMenu.transform);
        // Deactivated only after its children are attached, so the back button and the list
        // content start hidden along with it.
        lobbyMenu.SetActive(false);
        var entry = Make<LobbyDataEntry>("LobbyEntry", prefabs);
        entry.LobbyNameText = entry.gameObject.AddComponent<TextMeshProUGUI>();
        // A persistent listener, unlike one added with AddListener, is copied by Instantiate and
        // retargeted to the copy, so each lobby row made from this template calls its own
        // JoinLobby.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(entry.gameObject.AddComponent<Button>().onClick, entry.JoinLobby);
        var list = Make<LobbiesListManager>("LobbiesListManager", null);
        list.lobbiesMenu = lobbyMenu;
        list.backButton = lobbyBack;
        list.lobbyDataItemPrefab = entry.gameObject;
        list.multiplayerUI = multiplayerUI;
        list.lobbyListContent = content;
        list.lobbiesButton = lobbies.gameObject;
        list.hostButton = host.gameObject;
        lobbies.onClick.AddListener(list.GetListOfLobbies);

        var manager = Make<NetworkManager>("NetworkManager", null);
        // BuildPlayer runs here, after the materials exist; NetworkManager.OnServerAddPlayer
        // clones the returned root for each connection.
        manager.playerPrefab = BuildPlayer();
        Make<SteamManager>("SteamManager", null);
        var lobby = Make<steamlobby>("SteamLobby", null);
        lobby.loading = loading;
        // Hosting goes through Steam first: HostLobby only asks for a lobby, and the server starts
        // in steamlobby.OnLobbyCreated once Steam reports success.
        host.onClick.AddListener(lobby.HostLobby);

        var menu = Make<mainMenu>("MainMenu", null);
        menu.startButton = start;
        menu.quitButton = quit;
        // The one quit button fills both quitButton and exitButton.
        menu.exitButton = quit;
        menu.settingsButton = settingsButton;
        menu.backButton = back;
        menu.createButton = create;
        menu.joinButton = join;
        // The host and lobbies buttons of the multiplayer canvas double as createGame and
        // joinGame, so whatever mainMenu attaches to them shares these buttons with HostLobby and
        // GetListOfLobbies.
        menu.createGame = host;
        menu.joinGame = lobbies;
        menu.sensitivitySlider = sensitivity;
        menu.sensitivityText = sensitivityText.gameObject;
        menu.canvas = canvas;
        menu.playerUI = playerUI;
        menu.settingsUI = settingsUI;
        menu.multiplayerUI = multiplayerUI;
        menu.lobbyListMenu = lobbyMenu;
        menu.menuCamera = menuCamera;
        menu.steamlobby = lobby;

        var photonMenu = Make<Canvas>("PhotonMenu", null);
        var rooms = photonMenu.gameObject.AddComponent<gameManager>();
        rooms.input_Create = Make<TMP_InputField>("RoomCreateInput", photonMenu.transform);
        rooms.input_Join = Make<TMP_InputField>("RoomJoinInput", photonMenu.transform);
        Make<Button>("CreateRoomButton", photonMenu.transform).onClick.AddListener(rooms.CreateRoom);
        Make<Button>("JoinRoomButton", photonMenu.transform).onClick.AddListener(rooms.JoinRoom);
        Make<Button>("JoinRandomButton", photonMenu.transform).onClick.AddListener(rooms.JoinRandomRoom);

        var volume = Make<PostProcessVolume>("PostProcessVolume", null);
        volume.profile = new PostProcessProfile();
        volume.profile.AddSettings<Vignette>();
        // No field holds these particle systems; only their tags identify them.
        Make<ParticleSystem>("LandingParticles", null).tag = "landingParticles";
        Make<ParticleSystem>("BouncyParticles", null).tag = "bouncyParticles";

        // A box's position is its center and its extent lives in the collider size, so Ground,
        // centered at y -0.5 with height 1, has its top at y 0.
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400), 0, "Ground");
        // The Wall's near face is at x 5.5 and it sits on layer 0, inside the Default mask that
        // wallRunning casts against, so a body centered at x 4.5 is 1 from it, within the 1.5 side
        // ray.
        Box("Wall", new Vector3(6, 5, 0), new Vector3(1, 10, 60), 0, "Untagged");
        // The rotation is set after Box returns, so the collider turns about the box's center.
        Box("Ramp", new Vector3(-20, 2, 0), new Vector3(8, 1, 20), 0, "Ramp").transform.rotation = Quaternion.Euler(-20, 0, 0);
        Box("BouncySquare", new Vector3(20, 0.5f, 0), new Vector3(6, 1, 6), 0, "bouncySquare");
        // Only these two targets are on grappleLayer, the mask that both the swing grapple and the
        // direct grapple cast against.
        Box("GrappleTarget", new Vector3(0, 30, 40), new Vector3(6, 6, 6), LayerMask.NameToLayer("grappleLayer"), "Untagged");
        Box("GrappleTarget2", new Vector3(-30, 30, 0), new Vector3(6, 6, 6), LayerMask.NameToLayer("grappleLayer"), "Untagged");

        // Runs on every load of a scene named gameScene, each time building a new set of gameScene
        // prefabs and a new spawner.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "gameScene") BuildGameScene(); };
    }

    // The player prefab: root with NetworkIdentity and ObjectStatus, first child the body with the player scripts.
    static GameObject BuildPlayer()
    {
        // The root stays under the inactive prefabs holder; the clone that OnServerAddPlayer makes
        // has no parent and so is active.
        var root = new GameObject("Player");
        root.transform.SetParent(prefabs);
        var status = root.AddComponent<ObjectStatus>();
        root.AddComponent<NetworkIdentity>();

        // The Player layer keeps bodies out of the Default mask that wallRunning uses for walls
        // and ground, so another player alongside is not taken for a wall.
        var body = new GameObject("Body") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        // Body is the root's first child, and Join moves GetChild(0), so a child added to the root
        // before it would be moved instead.
        body.transform.SetParent(root.transform);
        // With radius 1 and its center 1 above the root, the sphere's bottom is level with the
        // root: a root at y 0 rests on the Ground's top at y 0.
        body.transform.localPosition = new Vector3(0, 1, 0);
        body.AddComponent<SphereCollider>().radius = 1f;
        var rb = body.AddComponent<Rigidbody>();
        var skin = body.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMaterial = defaultMaterial;
        var animator = body.AddComponent<Animator>();
        // Goes on the body, which the Rigidbody moves, rather than on the root.
        body.AddComponent<NetworkTransformReliable>();

        var camera = Make<Camera>("Camera", body.transform);
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<AudioListener>();
        camera.gameObject.AddComponent<deleteCamera>();
        var prediction = new GameObject("PredictionPoint");
        // Parented to the root rather than the camera, so it does not turn with the view; the gun
        // and audiolistenersetup are given this same object.
        prediction.transform.SetParent(root.transform);
        camera.gameObject.AddComponent<audiolistenersetup>().predictionPoint = prediction;
        var holder = new GameObject("weaponHolder");
        holder.transform.SetParent(camera.transform);
        var gun = Make<GrappleGun>("GrappleGun", holder.transform);
        gun.transform.localPosition = new Vector3(0.4f, -0.3f, 0.5f);
        var tip = new GameObject("GunTip").transform;
        tip.SetParent(gun.transform);
        // With no rotation, the tip sits at (0.4, -0.3, 1.0) from the camera: the gun's offset
        // plus 0.5 further forward.
        tip.localPosition = new Vector3(0, 0, 0.5f);
        var rope = Make<GrapplingRope>("Rope", holder.transform);
        var infectedRope = Make<LineRenderer>("InfectedRope", holder.transform);
        var motion = gun.gameObject.AddComponent<GrappleGunMotion>();
        // cameraTransform is not public, so reflection sets it; if the field is renamed, GetField
        // returns null and this line throws during Build.
        typeof(GrappleGunMotion).GetField("cameraTransform", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(motion, camera.transform);
        var fast = Make<ParticleSystem>("FastParticles", camera.transform);
        fast.gameObject.AddComponent<fastParticles>();

        // All player scripts share the body: wallRunning finds movement and the Rigidbody with
        // GetComponent on its own object, and each NetworkBehaviour looks up its netIdentity
        // through its parents to the root.
        var move = body.AddComponent<movement>();
        var wall = body.AddComponent<wallRunning>();
        var swing = body.AddComponent<swingGrapple>();
        var tag = body.AddComponent<Tag>();
        var color = body.AddComponent<PlayerColor>();
        var infected = body.AddComponent<InfectedGrapple>();
        var ik = body.AddComponent<inverseKinematics>();

        move.rb = rb;
        move.animator = animator;
        move.SkinnedMeshRenderer = skin;
        // wallRunning pushes the body along a wall only while its speed along the wall is below
        // this value.
        move.wallRunSpeed = 15f;
        move.wr = wall;
        move.playerCamera = camera;
        // The field named isGrappling takes the GrappleGun itself.
        move.isGrappling = gun;
        move.swingGrapple = swing;
        move.fastParticles = fast;
        var sounds = new GameObject("Sounds");
        sounds.transform.SetParent(body.transform);
        // Seven separate AudioSource components sit on one child object, one for each sound.
        move.walkingSound = sounds.AddComponent<AudioSource>();
        move.jumpingSound = sounds.AddComponent<AudioSource>();
        move.slidingSound = sounds.AddComponent<AudioSource>();
        move.fallingSound = sounds.AddComponent<AudioSource>();
        move.landingSound = sounds.AddComponent<AudioSource>();
        move.bonesCrunchingSound = sounds.AddComponent<AudioSource>();
        move.music = sounds.AddComponent<AudioSource>();
        move.EyeLeft = Make<MeshRenderer>("EyeLeft", body.transform);
        move.EyeRight = Make<MeshRenderer>("EyeRight", body.transform);
        // Each arm is a three-bone chain (arm, forearm, hand), each bone parented to the one
        // before.
        move.rightArm = Bone("RightArm", body.transform);
        move.rightForeArm = Bone("RightForeArm", move.rightArm);
        move.rightHand = Bone("RightHand", move.rightForeArm);
        move.leftArm = Bone("LeftArm", body.transform);
        move.leftForeArm = Bone("LeftForeArm", move.leftArm);
        move.leftHand = Bone("LeftHand", move.leftForeArm);

        wall.whatIsWall = LayerMask.GetMask("Default");
        // Walls and ground share the Default mask, so wallRunning's 2-unit downward ray hits the
        // Ground box: a body centered at y 1 counts as grounded and must be above y 2 to start a
        // wall run.
        wall.whatIsGround = LayerMask.GetMask("Default");
        swing.gunTip = tip;
        swing.cam = camera.transform;
        swing.player = body.transform;
        swing.grappleLayer = LayerMask.GetMask("grappleLayer");

        gun.player = body.transform;
        gun.lineRenderer = gun.gameObject.AddComponent<LineRenderer>();
        gun.grappleLayer = LayerMask.GetMask("grappleLayer");
        gun.grappleTip = tip;
        gun.grappleSound = gun.gameObject.AddComponent<AudioSource>();
        gun.playerCamera = camera;
        gun.playerCameraTransform = camera.transform;
        gun.predictionPoint = prediction.transform;
        gun.predictionSphereCastRadius = 1f;
        gun.swingGrapple = swing;
        gun.infectedGrapple = infected;

        rope.lineRenderer = rope.gameObject.AddComponent<LineRenderer>();
        rope.grappleGun = gun;
        rope.swingGrappleGun = swing;
        rope.quality = 20;
        rope.damper = 14;
        rope.strength = 800;
        rope.velocity = 15;
        rope.waveCount = 3;
        rope.waveHeight = 1;
        // affectCurve falls in a straight line from 1 at time 0 to 0 at time 1.
        rope.affectCurve = AnimationCurve.Linear(0, 1, 1, 0);

        tag.infected = infectedMaterial;
        tag.Default = defaultMaterial;
        // PlayerColor and InfectedGrapple both point at the root's single ObjectStatus.
        color.tagged = status;
        color.highlightMaterial = highlightMaterial;
        infected.Tag = tag;
        infected.tagged = status;
        infected.directGrapple = gun;
        // The field named grappleGun takes the gun tip's transform.
        infected.grappleGun = tip;
        infected.playerCamera = camera.transform;
        infected.highlightMaterial = highlightMaterial;
        infected.defaultmat = defaultMaterial;
        infected.lr = infectedRope;
        infected.swingGrapple = swing;
        ik.animator = animator;
        ik.rightHandBone = move.rightHand;
        // The IK target hangs under the body, not under the arm chain, so moving the arm does not
        // move the target.
        ik.rightHandTarget = Bone("RightHandTarget", body.transform);

        var nameTag = Make<NameTag>("NameTag", body.transform);
        nameTag.transform.localPosition = new Vector3(0, 1.5f, 0);
        nameTag.textMeshPro = nameTag.gameObject.AddComponent<TextMeshPro>();
        var avatar = Make<ProfilePicture>("Avatar", body.transform);
        avatar.gameObject.AddComponent<MeshRenderer>();
        return root;
    }

    // "gameScene": the Photon flow's spawner and the prefabs it spawns through Resources.
    static void BuildGameScene()
    {
        var gunPrefab = new GameObject("grappleGun");
        // Both templates sit under the inactive prefabs holder, out of play, and are registered
        // with Resources under their own names.
        gunPrefab.transform.SetParent(prefabs);
        gunPrefab.AddComponent<Photon.Pun.PhotonView>();
        var player = new GameObject("playerPrefab");
        player.transform.SetParent(prefabs);
        player.AddComponent<Photon.Pun.PhotonView>();
        var camera = Make<Camera>("Camera", player.transform);
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
        var guns = player.AddComponent<GrappleGunManager>();
        guns.grappleGunPrefab = gunPrefab;
        guns.cameraTransform = camera.transform;
        Resources.Add("playerPrefab", player);
        Resources.Add("grappleGun", gunPrefab);

        var spawner = Make<PlayerSpawner>("PlayerSpawner", null);
        spawner.playerPrefab = player;
        spawner.spawnPoint = new GameObject("SpawnPoint").transform;
        spawner.spawnPoint.position = new Vector3(10, 1, 10);
    }

    /// <summary>
    /// SetParent with false keeps the new object's zero local position, so it starts at its
    /// parent's origin, or at the world origin when parent is null.
    /// </summary>
    static T Make<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static Transform Bone(string name, Transform parent)
    {
        var bone = new GameObject(name).transform;
        bone.SetParent(parent, false);
        return bone;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, int layer, string tag)
    {
        var box = new GameObject(name) { layer = layer, tag = tag };
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    // A second player joins the host, as a remote client would.
    public static GameObject Join()
    {
        var manager = NetworkManager.singleton;
        // The connection id is the number of NetworkIdentity objects found: with only the host's
        // player found it is 1, and the next join gets 2.
        manager.OnServerAddPlayer(new NetworkConnectionToClient(Object.FindObjectsOfType<NetworkIdentity>().Length));
        // The newest player is taken to be the last NetworkIdentity found.
        var player = Object.FindObjectsOfType<NetworkIdentity>().Last().gameObject;
        // Its body, the first child, goes to (0, 1, 8), which is 8 units along z from a body
        // spawned at the origin.
        player.transform.GetChild(0).position = new Vector3(0, 1, 8);
        return player;
    }

    // An object by name, or by path from a root object; spaces in names are left out ("Player[connId=0]/Body").
    public static GameObject Find(string path)
    {
        // Commands are split on spaces, so a path cannot hold one. The first part is matched
        // against names with their spaces removed, while the later parts go to Transform.Find as
        // typed.
        string[] parts = path.Split('/');
        // Any object with that name qualifies, not only roots. The prefabs holder and its
        // templates are left out, and active objects are tried before inactive ones.
        var all = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Where(o => o.transform.root != prefabs && o.name.Replace(" ", "") == parts[0])
            .OrderBy(o => o.activeInHierarchy ? 0 : 1);
        foreach (var go in all)
        {
            // Candidates are tried in turn and the first whose path resolves wins; for example,
            // "Player[connId=0]/Body/Camera" matches "Player [connId=0]", then looks up
            // Body/Camera beneath it.
            Transform found = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
            if (found != null) return found.gameObject;
        }
        throw new ArgumentException("no object " + path);
    }

    // What a player can see: an active, enabled element under no hidden canvas.
    static bool Visible(Behaviour element)
    {
        if (!element.isActiveAndEnabled) return false;
        // isActiveAndEnabled covers inactive objects, but a Canvas switched off with enabled =
        // false leaves its children active, so the parent chain, the element's own object
        // included, is checked for one.
        for (Transform t = element.transform; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return false;
        }
        return true;
    }

    public static void Run(TextReader input)
    {
        string line;
        // Reads until the input ends or the application quits. A failing command prints its
        // message after "? " and the loop goes on to the next line.
        while (!Application.isQuitting && (line = input.ReadLine()) != null)
        {
            // Runs of spaces count as one separator, and lines that are empty or start with # are
            // skipped.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                Command(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
    }

    /// <summary>
    /// Invariant culture, so 0.5 parses the same under any locale.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Command(string[] w)
    {
        // A command with too few words throws IndexOutOfRangeException, which Run prints like any
        // other error.
        switch (w[0])
        {
            case "frames":
                // Stops early if the application quits; a count of 0 or less runs no frame.
                for (int i = int.Parse(w[1]); i > 0 && !Application.isQuitting; i--) Engine.Frame();
                break;
            // Key names must match a KeyCode name exactly, case included.
            case "press": Input.Press(Enum.Parse<KeyCode>(w[1])); break;
            case "release": Input.Release(Enum.Parse<KeyCode>(w[1])); break;
            case "mouse": Input.MoveMouse(Number(w[1]), Number(w[2])); break;
            case "click":
                var button = Find(w[1]).GetComponent<Button>();
                // A hidden button is reported instead of clicked.
                if (Visible(button)) button.onClick.Invoke();
                else Console.WriteLine(w[1] + " is not on screen");
                break;
            case "type":
                // The words after the name are joined with single spaces, so runs of spaces in the
                // typed text collapse; with no words, the field becomes empty.
                Find(w[1]).GetComponent<TMP_InputField>().text = string.Join(" ", w.Skip(2));
                break;
            case "slide": Find(w[1]).GetComponent<Slider>().value = Number(w[2]); break;
            case "join": Console.WriteLine("joined: " + Join().name); break;
            case "put": Find(w[1]).transform.position = new Vector3(Number(w[2]), Number(w[3]), Number(w[4])); break;
            case "show":
                var go = Find(w[1]);
                // w[2] is a component's short type name, or GameObject for the object itself; the
                // first component with that name is the one read.
                object component = w[2] == "GameObject" ? go : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == w[2])
                    ?? throw new ArgumentException("no component " + w[2]);
                Console.WriteLine($"{w[1]} {w[2]} {w[3]} = {Member(component, w[3])}");
                break;
            default: throw new ArgumentException("unknown command " + w[0]);
        }
    }

    // A field or property by name, private ones too, as the Inspector's debug view shows it.
    public static object Member(object target, string name)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        // Walking BaseType reaches private members of base classes, which GetField and GetProperty
        // do not return for a derived type, so each level is searched with DeclaredOnly.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            // Fields are tried before properties at each level; on swingGrapple, the name
            // isLocalPlayer is found at the NetworkBehaviour level as a property.
            var field = t.GetField(name, all | BindingFlags.DeclaredOnly);
            if (field != null) return field.GetValue(target);
            var property = t.GetProperty(name, all | BindingFlags.DeclaredOnly);
            if (property != null) return property.GetValue(target);
        }
        throw new ArgumentException("no member " + name);
    }
}
