/*
 * Builds the station in code and returns its Gameplay. It loads the scene named Station, then
 * creates data assets for doors, resources, the explorer team and survival. It makes template
 * characters, rooms and a gauge under the inactive Prefabs holder, then the room grid, gameplay
 * systems, camera and UI under the root, and activates the root last. Room and Door lay out one
 * room's colliders, doors, door paths, machine and explorer targets. Child parents and places each
 * created object, and Rates turns a zero value into an empty array.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds in code what the editor's scene and prefabs would hold: rooms 10 wide and 4 high, the
/// player's lane at z = 0. Prefabs sit under an inactive holder; the scene is built under an
/// inactive root, then activated as a scene loads.
/// </summary>
public static class StationScene
{
    public const string Name = "Station";

    public static Gameplay Build()
    {
        // Loading first makes the loaded scene's name equal Name, so Session.HasEnded starts
        // false.
        SceneManager.LoadScene(Name);
        var Root = new GameObject(Name);
        // Components added under an inactive root get no Awake until the root is activated at the
        // end, so their Awake runs after every field below is set.
        Root.SetActive(false);
        var Prefabs = Child(Root, "Prefabs", Vector3.zero);
        // This holder stays inactive after the root is activated, so the templates under it never
        // wake; only copies made from them run.
        Prefabs.SetActive(false);

        var DoorData = ScriptableObject.CreateInstance<DoorData>();
        DoorData.OpeningDuration = Range(1.0f, 3.0f);
        // Energy starts between 60 and 80 and is in Warning at 20 or below. Oxygen's dead
        // threshold is 0, and because GetState tests with <=, a value of exactly 0 is already
        // Dead.
        var Energy = Resource(App.Resource.Energy, "Energy", Range(0.0f, 100.0f), Range(60.0f, 80.0f), 20.0f, -1.0f);
        var Oxygen = Resource(App.Resource.Oxygen, "Oxygen", Range(0.0f, 100.0f), Range(100.0f, 100.0f), 25.0f, 0.0f);
        // The explorer count starts at exactly 1. GetState gives Warning at 0, because 0 is not <=
        // -1 but is <= 0; only -1 or less is Dead.
        var ExplorerCount = Resource(App.Resource.ExplorerCount, "Explorers", Range(0.0f, 4.0f), Range(1.0f, 1.0f), 0.0f, -1.0f);
        var TeamData = ScriptableObject.CreateInstance<ExplorerTeamData>();
        TeamData.Resources = new ResourceData[] { ExplorerCount };
        // The team uses 1 Oxygen for each full second its updater runs.
        TeamData.Consumptions = Rates(App.Resource.Oxygen, 1.0f, 1.0f);
        TeamData.Productions = Rates();
        var SurvivalData = ScriptableObject.CreateInstance<ExplorerTeamData>();
        SurvivalData.Resources = new ResourceData[] { Energy, Oxygen };
        SurvivalData.Consumptions = Rates();
        SurvivalData.Productions = Rates();

        // Session.Player finds the player by its SensorEmitter, so the explorer template made
        // below gets none.
        var Player = Character(Prefabs, "Player", true);
        Player.gameObject.AddComponent<SensorEmitter>();
        var Gauge = Child(Prefabs, "Gauge", Vector3.zero).AddComponent<GaugeController>();
        Gauge.NameText = Graphic<Text>(Gauge.gameObject, "Name", 40.0f, 20.0f);
        // GaugeController scales this bar's x by the value's place within its bounds.
        Gauge.BarImage = Graphic<Image>(Gauge.gameObject, "Bar", 40.0f, 100.0f);
        Gauge.NormalColor = new Color(0.2f, 0.8f, 0.2f);
        Gauge.WarningColor = new Color(0.9f, 0.1f, 0.1f);

        var Grid = Child(Root, "Room Grid", Vector3.zero).AddComponent<RoomGridManager>();
        Grid.RoomCount = 8;
        // A cell is 10 by 4, the same as a room's floor width and height, so neighbouring rooms
        // meet edge to edge.
        Grid.CellSize = new Vector2(10.0f, 4.0f);
        // The flags are, in order: can be switched on and off, needs energy, can be activated only
        // once, artifact, exit. The exit and artifact machines differ only in the last two.
        Grid.EntryRoomPrefab = Room(Prefabs, DoorData, Machine("Exit", true, false, true, false, true, Rates(), Rates()));
        Grid.ArtifactRoomPrefab = Room(Prefabs, DoorData, Machine("Artifact", true, false, true, true, false, Rates(), Rates()));
        // The Generator makes 2 Energy each second. The Recycler needs energy, uses 1 Energy each
        // second and makes 2 Oxygen each second.
        Grid.RoomPrefabs = new RoomController[]
        {
            Room(Prefabs, DoorData, Machine("Generator", true, false, false, false, false, Rates(), Rates(App.Resource.Energy, 2.0f, 1.0f))),
            Room(Prefabs, DoorData, Machine("Recycler", true, true, false, false, false, Rates(App.Resource.Energy, 1.0f, 1.0f), Rates(App.Resource.Oxygen, 2.0f, 1.0f))),
        };

        var Gameplay = Child(Root, "Gameplay", Vector3.zero).AddComponent<Gameplay>();
        Gameplay.SurvivalSystem = Child(Root, "Survival System", Vector3.zero).AddComponent<SurvivalSystemController>();
        Gameplay.SurvivalSystem.Data = SurvivalData;
        Gameplay.ExplorerTeam = Child(Root, "Explorer Team", Vector3.zero).AddComponent<ExplorerTeamController>();
        Gameplay.ExplorerTeam.Data = TeamData;
        Gameplay.RoomGrid = Grid;
        Gameplay.PlayerCharacterPrefab = Player;
        Gameplay.ExplorerCharacterPrefab = Character(Prefabs, "Explorer", false);
        Gameplay.PlayerCamera = Child(Root, "Camera", Vector3.zero).AddComponent<PlayerCameraController>();
        // The camera's Zoom starts at 0.5, so the camera begins 5 + 0.5 × 10 = 10 units in front
        // of its target.
        Gameplay.PlayerCamera.Distance = Range(5.0f, 15.0f);
        Gameplay.ScrollWheelSensitivity = 10.0f;
        Gameplay.GaugePrefab = Gauge;
        Gameplay.GaugeSpacing = 10.0f;

        var Canvas = Child(Root, "Canvas", Vector3.zero);
        Gameplay.StatusBarText = Graphic<Text>(Canvas, "Status Bar", 800.0f, 20.0f);
        Gameplay.ResourceGaugePanel = Graphic<Image>(Canvas, "Resource Gauges", 200.0f, 120.0f);
        Gameplay.ExplorerTeamPanel = Graphic<Image>(Canvas, "Explorer Team Gauges", 200.0f, 120.0f);
        var ActionPanel = Child(Canvas, "Action Panel", Vector3.zero);
        // Session shows MessageText only while its parent, the Action Panel object, is active.
        Gameplay.ActionPanel = new Gameplay.ActionPanelManager
        {
            BackgroundImage = Graphic<Image>(ActionPanel, "Background", 400.0f, 40.0f),
            ProgressBarImage = Graphic<Image>(ActionPanel, "Progress Bar", 400.0f, 4.0f),
            MessageText = Graphic<Text>(ActionPanel, "Message", 400.0f, 40.0f),
        };
        Gameplay.SettingsForActionPanel = new Gameplay.ActionPanelSettings
        {
            PendingActionColor = new Color(0.2f, 0.4f, 0.9f),
            ExecutingActionColor = new Color(0.9f, 0.7f, 0.1f),
            SuccessfulActionColor = new Color(0.2f, 0.8f, 0.2f),
            FailedActionColor = new Color(0.9f, 0.1f, 0.1f),
        };

        // Activating the root wakes every component outside the Prefabs holder.
        Root.SetActive(true);
        return Gameplay;
    }

    /// <summary>
    /// Two floor boxes leave a 1-wide shaft at x 1.5 to 2.5; the walls are the left and right
    /// door panels; the top and bottom sensors sit on either side of the shaft,
    /// and no two sensors touch.
    /// </summary>
    static RoomController Room(GameObject Prefabs, DoorData DoorData, MachineData MachineData)
    {
        var Room = Child(Prefabs, MachineData.ShortName + " Room", Vector3.zero).AddComponent<RoomController>();
        // This box spans x -5 to 1.5 and the next one spans 2.5 to 5, a full cell width of 10.
        Box(Child(Room.gameObject, "Floor", Vector3.zero), new Vector3(-1.75f, -0.1f, 0.0f), new Vector3(6.5f, 0.2f, 4.0f));
        Box(Child(Room.gameObject, "Floor", Vector3.zero), new Vector3(3.75f, -0.1f, 0.0f), new Vector3(2.5f, 0.2f, 4.0f));
        var Wall = new Vector3(0.4f, 4.0f, 1.0f);
        var Hatch = new Vector3(1.0f, 0.2f, 1.0f);
        // The side panels sit at x -4.7 - 0.3 = -5 and 4.7 + 0.3 = 5. A room's right panel and its
        // right neighbour's left panel therefore lie on the same shared edge.
        Door(Room, DoorData, App.ConnectionDirection.Left, -4.7f, new Vector3(-0.3f, 0.0f, 0.0f), new Vector3(0.0f, 2.0f, 0.0f), Wall);
        Door(Room, DoorData, App.ConnectionDirection.Right, 4.7f, new Vector3(0.3f, 0.0f, 0.0f), new Vector3(0.0f, 2.0f, 0.0f), Wall);
        // The top hatch lies at x 0.9 + 1.1 = 2, covering the shaft, with its centre at y 3.9.
        // That matches the bottom hatch of the room above, at 4 - 0.1. Its path climbs from y 0.05
        // to 4.05, the upper floor, then steps to x 3.2.
        Door(Room, DoorData, App.ConnectionDirection.Top, 0.9f, new Vector3(1.1f, 4.0f, 0.0f), new Vector3(0.0f, -0.1f, 0.0f), Hatch, new Vector3(1.1f, 0.05f, 0.0f), new Vector3(1.1f, 4.05f, 0.0f), new Vector3(2.3f, 4.05f, 0.0f));
        // The bottom hatch is at x 3 - 1 = 2, in the same shaft. Its path drops to y -3.95 on the
        // lower floor, then steps to x 0.8.
        Door(Room, DoorData, App.ConnectionDirection.Bottom, 3.0f, new Vector3(-1.0f, 0.0f, 0.0f), new Vector3(0.0f, -0.1f, 0.0f), Hatch, new Vector3(-1.0f, 0.05f, 0.0f), new Vector3(-1.0f, -3.95f, 0.0f), new Vector3(-2.2f, -3.95f, 0.0f));
        // The machine's sensor covers x -2.8 to -1.2. The left door's covers -5.5 to -3.9 and the
        // top door's covers 0.1 to 1.7, so the ranges stay apart.
        Room.Machine = Child(Room.gameObject, MachineData.ShortName, new Vector3(-2.0f, 0.0f, 0.0f)).AddComponent<MachineController>();
        Room.Machine.Data = MachineData;
        Room.Machine.gameObject.AddComponent<SensorDetector>().Radius = 0.8f;
        // The targets sit at z 1, off the player's lane at z 0.
        Room.ExplorerTargets = new float[] { -3.5f, -0.5f, 3.8f }.Select(X => Child(Room.gameObject, "Explorer Target", new Vector3(X, 0.0f, 1.0f)).transform).ToArray();
        // Every room also uses 1 Energy every 5 seconds, besides what its machine uses.
        Room.Consumptions = Rates(App.Resource.Energy, 1.0f, 5.0f);
        Room.Productions = Rates();
        return Room;
    }

    /// <summary>
    /// The panel slides out of the lane along z; a top door's path climbs the shaft, a bottom
    /// door's goes down it.
    /// </summary>
    static void Door(RoomController Room, DoorData Data, App.ConnectionDirection Direction, float X, Vector3 PanelPosition, Vector3 Center, Vector3 Size, params Vector3[] Path)
    {
        // The door is named from the enum, such as "Top Door".
        var Door = Child(Room.gameObject, Direction + " Door", new Vector3(X, 0.0f, 0.0f)).AddComponent<DoorController>();
        Door.Direction = Direction;
        Door.Data = Data;
        Door.gameObject.AddComponent<SensorDetector>().Radius = 0.8f;
        var Panel = Child(Door.gameObject, "Panel", PanelPosition);
        Box(Panel, Center, Size);
        Panel.AddComponent<DoorAnimator_A>().OpenedDeltaPosition = new Vector3(0.0f, 0.0f, 2.0f);
        var Nodes = Path.Select(Node => Child(Door.gameObject, "Path", Node).transform).ToArray();
        // Only the top door gets an upward path and only the bottom door a downward one; side
        // doors get two empty arrays.
        Door.PathUpward = (Direction == App.ConnectionDirection.Top) ? Nodes : new Transform[0];
        Door.PathDownward = (Direction == App.ConnectionDirection.Bottom) ? Nodes : new Transform[0];
    }

    static AnyCharacterController Character(GameObject Prefabs, string Name, bool IsPlayer)
    {
        var Character = Child(Prefabs, Name, Vector3.zero).AddComponent<AnyCharacterController>();
        Character.MotionSpeed = Range(2.0f, 4.0f);
        Character.TurnSpeed = 360.0f;
        Character.AllowToStickZaxis = IsPlayer;
        var Controller = Character.GetComponent<CharacterController>();
        // A radius of 0.3 gives a body 0.6 wide, narrower than the 1-wide shaft.
        Controller.radius = 0.3f;
        Controller.height = 1.6f;
        return Character;
    }

    static MachineData Machine(string ShortName, bool CanBeSwitchedOnOff, bool NeedEnergyToBeActive, bool CanBeActivatedOnlyOnce, bool IsArtifact, bool IsExit, App.ResourceTimeUpdaterDefinition[] Consumptions, App.ResourceTimeUpdaterDefinition[] Productions)
    {
        var Data = ScriptableObject.CreateInstance<MachineData>();
        Data.ShortName = ShortName;
        Data.CanBeSwitchedOnOff = CanBeSwitchedOnOff;
        Data.NeedEnergyToBeActive = NeedEnergyToBeActive;
        Data.CanBeActivatedOnlyOnce = CanBeActivatedOnlyOnce;
        Data.IsArtifact = IsArtifact;
        Data.IsExit = IsExit;
        Data.Consumptions = Consumptions;
        Data.Productions = Productions;
        return Data;
    }

    static ResourceData Resource(App.Resource Resource, string ShortName, FloatRange Bounds, FloatRange InitialValue, float WarningThreshold, float DeadThreshold)
    {
        var Data = ScriptableObject.CreateInstance<ResourceData>();
        Data.Resource = Resource;
        Data.ShortName = ShortName;
        Data.Bounds = Bounds;
        Data.InitialValue = InitialValue;
        Data.WarningThreshold = WarningThreshold;
        Data.DeadThreshold = DeadThreshold;
        return Data;
    }

    /// <summary>
    /// No rate, or Value of the resource each Period seconds.
    /// </summary>
    static App.ResourceTimeUpdaterDefinition[] Rates(App.Resource Resource = App.Resource.Energy, float Value = 0.0f, float Period = 0.0f)
    {
        // A zero Value gives an empty array whatever the Period, so Rates() means no rate. With a
        // Period of 0, ResourceUpdater would add the Value on every update.
        return (Value == 0.0f) ? new App.ResourceTimeUpdaterDefinition[0] : new App.ResourceTimeUpdaterDefinition[] { new App.ResourceTimeUpdaterDefinition { Resource = Resource, Value = Value, Period = Period } };
    }

    static FloatRange Range(float Minimum, float Maximum) { return new FloatRange { Minimum = Minimum, Maximum = Maximum }; }

    static T Graphic<T>(GameObject Parent, string Name, float Width, float Height) where T : Graphic, new()
    {
        var Graphic = Child(Parent, Name, Vector3.zero).AddComponent<T>();
        Graphic.rectTransform.rect = new Rect(0.0f, 0.0f, Width, Height);
        return Graphic;
    }

    static void Box(GameObject Owner, Vector3 Center, Vector3 Size)
    {
        var Box = Owner.AddComponent<BoxCollider>();
        Box.center = Center;
        Box.size = Size;
    }

    static GameObject Child(GameObject Parent, string Name, Vector3 LocalPosition)
    {
        var Child = new GameObject(Name);
        // The parent is set first so that the local position on the next line is measured from
        // Parent.
        Child.transform.parent = Parent.transform;
        Child.transform.localPosition = LocalPosition;
        return Child;
    }
}
