/*
 * Builds the room-cleanup scene through a Session: the player rig with its camera, rays and turn
 * providers, three item-and-socket task pairs, a door opened from a hat socket and tied to a
 * blocker, a return trigger and the teleport carpet, a wall timer, an exit door and the settings
 * objects. Every object is made by Session.Add, so each name appears once in the scene and typed
 * lines reach the object by that name. Components are wired by direct field assignment, and the
 * task manager's two events are created here with listeners that print to the session's output.
 */
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace Host
{
    /// <summary>
    /// The room-cleanup scene as its scene file would hold it: the objects, their components and the
    /// Inspector references and event listeners. Art is a blank cube.
    /// </summary>
    public static class RoomScene
    {
        /// <summary>
        /// The task manager's total and the number of Item/Sock pairs built below both come from
        /// this value, so with 3 the scene holds Item1..Item3 and Sock1..Sock3.
        /// </summary>
        public const int TaskCount = 3;

        /// <summary>
        /// Runs on each build of the Room scene; since Session.Add rejects a name already in its
        /// table, a second call works only after the session has cleared that table, as its Build
        /// does.
        /// </summary>
        public static void Build(Session s)
        {
            // The player: XR Origin with its head camera, a body tagged Player, hands with rays.
            var origin = s.Add("XROrigin", Vector3.zero);
            var camera = s.Add("Camera", new Vector3(0f, 1.6f, 0f), origin);
            var player = s.Add("Player", new Vector3(0f, 1f, 0f), origin);
            player.tag = "Player";
            // This collider is what an enter line sends by default: "enter ReturnTrigger" looks up
            // the object named Player and passes its first Collider.
            player.AddComponent<BoxCollider>();
            var xrOrigin = origin.AddComponent<XROrigin>();
            // The origin's camera is the component on the Camera child, 1.6 m above the origin.
            xrOrigin.Camera = camera.AddComponent<Camera>();
            var moveSound = origin.AddComponent<TeleportMoveSound>();
            moveSound.rigToTrack = origin.transform;
            moveSound.audioSource = origin.AddComponent<AudioSource>();
            moveSound.teleportClip = Clip("teleport_whoosh");

            var leftRay = s.Add("LeftRay", new Vector3(-0.3f, 1.2f, 0.3f), origin).AddComponent<XRRayInteractor>();
            var rightRay = s.Add("RightRay", new Vector3(0.3f, 1.2f, 0.3f), origin).AddComponent<XRRayInteractor>();
            var turning = s.Add("Turning", Vector3.zero, origin);
            var snapTurn = turning.AddComponent<ActionBasedSnapTurnProvider>();
            var smoothTurn = turning.AddComponent<ActionBasedContinuousTurnProvider>();
            // Both turn providers sit on one object and are handed to the settings panel further
            // down; smooth turning starts disabled, leaving snap turning as the enabled one at
            // load.
            smoothTurn.enabled = false;

            // One fade canvas, a child of the camera, is shared by the carpet's two effects and by
            // the scene fader.
            var fade = s.Add("Fade", new Vector3(0f, 1.6f, 0f), camera).AddComponent<FadeCanvas>();

            // Tasks: an item for each task socket.
            var tasks = s.Add("TaskManager", Vector3.zero).AddComponent<TaskManager>();
            tasks.totalTasks = TaskCount;
            // The serializer creates the events; the host prints when they are raised.
            tasks.onAllTasksCompleted = new UnityEvent();
            tasks.onLose = new UnityEvent();
            tasks.onAllTasksCompleted.AddListener(() => s.Output.WriteLine("Event: TaskManager.onAllTasksCompleted"));
            tasks.onLose.AddListener(() => s.Output.WriteLine("Event: TaskManager.onLose"));
            for (int i = 1; i <= TaskCount; i++)
            {
                // For i = 1, 2, 3 the x coordinate is -1, 0 and 1, so each item lies on the floor
                // at z = 2 and its socket hangs 0.8 m up directly behind it at z = 3.
                Item(s, "Item" + i, new Vector3(i - 2f, 0.1f, 2f));
                var socket = s.Add("Sock" + i, new Vector3(i - 2f, 0.8f, 3f));
                // The socket interactor is what a place line looks up, as in "place Item2 Sock2".
                socket.AddComponent<XRSocketInteractor>();
                socket.AddComponent<SocketTaskComplete>();
                var success = socket.AddComponent<SocketSuccessSound>();
                success.audioSource = socket.AddComponent<AudioSource>();
                success.successClip = Clip("success");
            }

            // The door, opened by the hat on its stand, closed again on the way back.
            var doorObject = s.Add("Door", new Vector3(0f, 1f, 5f));
            doorObject.AddComponent<MeshRenderer>();
            doorObject.AddComponent<BoxCollider>();
            var door = doorObject.AddComponent<DoorVanish>();
            door.audioSource = doorObject.AddComponent<AudioSource>();
            door.openClip = Clip("door_open");
            door.closeClip = Clip("door_close");

            Item(s, "Hat", new Vector3(1f, 1f, 1f));
            s.Add("HatSocket", new Vector3(1f, 1.5f, 4.5f)).AddComponent<XRSocketInteractor>();
            // Find returns the HatSocket just added from the session's table; it is given the same
            // DoorVanish that the blocker, return trigger and carpet hold.
            s.Find("HatSocket").AddComponent<HatSocketOpensDoor>().door = door;

            var blocker = s.Add("Blocker", new Vector3(0f, 1f, 5.2f));
            blocker.AddComponent<BoxCollider>();
            blocker.AddComponent<DisableCollidersWhenDoorOpen>().door = door;

            var returnTrigger = s.Add("ReturnTrigger", new Vector3(0f, 1f, 4f));
            // A trigger collider at z = 4, between the sockets and the door at z = 5; "enter
            // ReturnTrigger" sends the Player's collider to it.
            returnTrigger.AddComponent<BoxCollider>().isTrigger = true;
            returnTrigger.AddComponent<ReturnDoorOnEnter>().door = door;

            // The timer, on the wall, with its music.
            var timerObject = s.Add("Timer", new Vector3(0f, 2f, 3f));
            var timer = timerObject.AddComponent<CleanupTimer>();
            timer.timerText = s.Add("TimerText", new Vector3(0f, 2f, 2.9f), timerObject).AddComponent<TextMeshPro>();
            timer.musicSource = timerObject.AddComponent<AudioSource>();
            timer.musicSource.clip = Clip("music");

            // The teleport carpet beyond the door, with its anchor on the floor.
            var carpet = s.Add("Carpet", new Vector3(0f, 0f, 8f));
            var anchor = carpet.AddComponent<TeleportAnchorWithFade>();
            anchor.teleportAnchorTransform = s.Add("CarpetAnchor", new Vector3(0f, 0f, 8f), carpet).transform;
            var closeDoor = carpet.AddComponent<CloseDoorOnTeleportCarpet>();
            closeDoor.door = door;
            closeDoor.cleanupTimer = timer;
            var carpetFx = carpet.AddComponent<TeleportCarpetFX>();
            carpetFx.fadeCanvas = fade;
            carpetFx.audio2D = carpet.AddComponent<AudioSource>();
            carpetFx.teleportClip = Clip("teleport");
            carpet.AddComponent<TeleportFadeFX>().fadeCanvas = fade;

            // The exit door, which lets the player out only when the room is clean.
            var exitDoor = s.Add("ExitDoor", new Vector3(0f, 1f, -2f));
            exitDoor.AddComponent<XRSimpleInteractable>();
            exitDoor.AddComponent<AudioSource>();
            var failMessage = s.Add("FailMessage", new Vector3(0f, 2f, -1.9f), exitDoor);
            failMessage.AddComponent<TextMeshPro>().text = "Still dirty!";
            var exit = exitDoor.AddComponent<ExitDoorInteraction>();
            exit.cleanupTimer = timer;
            exit.failMessage = failMessage;
            exit.deniedClip = Clip("denied");
            exit.winClip = Clip("win");
            var exitDebug = exitDoor.AddComponent<ExitDoorDebug>();
            exitDebug.hoverClip = Clip("hover");
            exitDebug.selectClip = Clip("press");

            // Settings: the panel's toggles, the distance-grab masks and the scene fader.
            var settings = s.Add("Settings", new Vector3(-1f, 1.2f, 1f));
            var panel = settings.AddComponent<SettingsPanel>();
            panel.leftRay = leftRay;
            panel.rightRay = rightRay;
            panel.snapTurn = snapTurn;
            panel.smoothTurn = smoothTurn;
            var grabToggle = s.Add("DistanceGrab", new Vector3(-1f, 1f, 1f)).AddComponent<DistanceGrabToggle>();
            grabToggle.leftRay = leftRay;
            grabToggle.rightRay = rightRay;
            grabToggle.defaultMask = 1;        // Default
            grabToggle.distanceGrabMask = 3;   // Default + DistanceGrab
            // Both rays start with the default mask, the one without the DistanceGrab layer; the
            // values 1 and 3 differ only in bit 1.
            leftRay.interactionLayers = grabToggle.defaultMask;
            rightRay.interactionLayers = grabToggle.defaultMask;
            s.Add("SceneFader", Vector3.zero).AddComponent<SceneFader>().fadeCanvas = fade;

            // A scene named anything but Room, such as the victory scene set here, is built empty
            // by the session's scene builder.
            var winLoader = s.Add("WinLoader", Vector3.zero).AddComponent<LoadSceneOnWin>();
            winLoader.victorySceneName = "Victory";
            tasks.onAllTasksCompleted.AddListener(winLoader.LoadVictory);

            s.Add("Notes", Vector3.zero).AddComponent<Notes>().notes =
                "- Put the three items in their sockets, then leave by the exit door before the time runs out.";
        }

        /// <summary>
        /// A grabbable object with a collider.
        /// </summary>
        static void Item(Session s, string name, Vector3 position)
        {
            // The interactable is what select, hover and place lines look up by the item's name.
            var item = s.Add(name, position);
            item.AddComponent<BoxCollider>();
            item.AddComponent<XRSimpleInteractable>();
        }

        static AudioClip Clip(string name)
        {
            // Each call makes a new clip carrying only its name, which is what show prints for a
            // clip reference.
            return AudioClip.Create(name);
        }
    }
}
