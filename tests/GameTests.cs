/*
 * Plays whole missions through a Session that advances time in frames, then checks what the scene
 * holds and what text it wrote. Each test starts its own Session at difficulty 0.5 with a seed.
 * Walk, Act and Run advance time, and the assertions read positions, room and door states,
 * resources and gauges. Dispose loads a scene named "None", which destroys every scene object so
 * that the next test starts from an empty scene. The engine's time, input and scene lists are
 * static and shared by all tests, so parallel runs are turned off.
 */
using System;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the station scene that the example builds, with the input a player gives. With seed 4,
/// room 1 (the artifact room) lies right of room 0, room 2 above it, room 6 left of it, room 3 right
/// of room 1 and room 4 above room 3, and no room is below room 0. With seed 0, an oxygen recycler
/// lies right of room 0. At difficulty 0.5 the player walks 3 units a second and doors open in 2.
/// </summary>
public class GameTests: IDisposable
{
    /// <summary>
    /// Given to the Session as its output; Shown empties it, so a message that was already read
    /// must be written again before a later check can find it.
    /// </summary>
    readonly StringWriter m_Output = new StringWriter();
    Session m_Session;

    /// <summary>
    /// Time.frameCount and Time.time are not reset here, so they keep counting from one test into
    /// the next.
    /// </summary>
    public void Dispose() { SceneManager.LoadScene("None"); }

    /// <summary>
    /// Seconds defaults to 3. The first test shows that no player exists after 1 second, so tests
    /// that walk at once depend on the full 3 seconds.
    /// </summary>
    void Start(int Seed, float Seconds = 3.0f)
    {
        m_Session = new Session(0.5f, Seed, m_Output);
        m_Session.Run(Seconds);
    }
    /// <summary>
    /// The sign picks the direction and the size picks how long the axis is held: Walk(-0.6f) holds
    /// Horizontal at -1 for 0.6 s, about 1.8 units left at 3 units a second.
    /// </summary>
    void Walk(float Seconds) { m_Session.Hold("Horizontal", Math.Sign(Seconds), Math.Abs(Seconds)); }
    /// <summary>
    /// The seconds that follow the press must cover whatever the press starts, such as a door
    /// opening or a climb.
    /// </summary>
    void Act(float Seconds) { m_Session.Press("Action #1"); m_Session.Run(Seconds); }
    /// <summary>What the screen showed since the last call.</summary>
    string Shown() { string Text = m_Output.ToString(); m_Output.GetStringBuilder().Clear(); return Text; }

    RoomGridManager Grid { get { return m_Session.Gameplay.RoomGrid; } }
    Vector3 PlayerPosition { get { return m_Session.Player.transform.position; } }
    Vector3 CameraPosition { get { return m_Session.Gameplay.PlayerCamera.transform.position; } }
    RoomController PlayerRoom { get { return Grid.GetRoom(PlayerPosition); } }
    /// <summary>
    /// Characters that carry a SensorEmitter are not counted as explorers.
    /// </summary>
    AnyCharacterController[] Explorers { get { return UnityEngine.Object.FindObjectsOfType<AnyCharacterController>().Where(Character => Character.GetComponent<SensorEmitter>() == null).ToArray(); } }
    float Survival(App.Resource Resource) { return m_Session.Gameplay.SurvivalSystem[Resource]; }
    /// <summary>
    /// Inactive objects are searched too, so doors of rooms not yet shown are found; First throws
    /// if the room has no door in that direction.
    /// </summary>
    static DoorController Door(RoomController Room, App.ConnectionDirection Direction) { return Room.GetComponentsInChildren<DoorController>(true).First(Door => Door.Direction == Direction); }
    /// <summary>
    /// Only active gauges are searched, and Single throws unless exactly one has that name.
    /// </summary>
    static GaugeController Gauge(UnityEngine.UI.Graphic Panel, string Name) { return Panel.GetComponentsInChildren<GaugeController>().Single(Gauge => Gauge.NameText.text == Name); }

    [Fact]
    public void MissionStart_FindsTheStationAndPutsThePlayerInRoomZero()
    {
        // After one second the search messages are written but there is no player yet; two more
        // seconds finish the start.
        Start(4, 1.0f);
        Assert.Contains("> Searching for a submarine station to explore..." + Environment.NewLine + "> A submarine station is found. Time to start to explore...", Shown());
        Assert.Null(m_Session.Player);
        m_Session.Run(2.0f);
        Assert.Equal(8, Grid.Rooms.Count);
        Assert.True(Grid.GetRoom(0).Machine.Data.IsExit);
        Assert.Single(Grid.Rooms, Room => Room.Machine.Data.IsArtifact);
        // Each room must have at least one neighbour in some direction.
        Assert.All(Grid.Rooms, Room => Assert.Contains(Enum.GetValues<App.ConnectionDirection>(), Direction => Grid.GetNeighborRoom(Room, Direction) != null));
        // Room 0 is the only active room at first; the door test shows a neighbour becoming active
        // once a door toward it opens.
        Assert.Equal(new[] { Grid.GetRoom(0) }, Grid.Rooms.Where(Room => Room.gameObject.activeSelf));
        Assert.True(Grid.GetRoom(0).IsActivated);
        Assert.Same(Grid.GetRoom(0), PlayerRoom);
        Assert.Equal(Gameplay.MissionState.SearchingArtifact, m_Session.Gameplay.CurrentMissionState);
        Assert.Equal(new Vector3(0.0f, 0.0f, -10.0f), CameraPosition);
    }

    [Fact]
    public void Walking_MovesAndTurnsThePlayer_TheCameraHoldsOnTheRoomAndZooms()
    {
        Start(4);
        // At 3 units a second, one second to the right gives x of about 3 and a facing of 90
        // degrees.
        Walk(1.0f);
        Assert.InRange(PlayerPosition.x, 2.9f, 3.1f);
        Assert.Equal(0.0f, PlayerPosition.y);
        Assert.Equal(90.0f, m_Session.Player.transform.eulerAngles.y, 1);
        // Two more seconds would reach x 9, but the player is held at x 4.5, while the camera's x
        // stays at 0.
        Walk(2.0f);
        Assert.Equal(4.5f, PlayerPosition.x, 3);
        Assert.Equal(0.0f, CameraPosition.x);
        Walk(-1.0f);
        Assert.Equal(270.0f, m_Session.Player.transform.eulerAngles.y, 1);
        float Distance = -CameraPosition.z;
        // Scrolling up brings the camera nearer.
        m_Session.Nudge("Mouse ScrollWheel", 1.0f);
        Assert.True(-CameraPosition.z < Distance);
        // Holding Vertical at -1 for one second leaves the camera exactly 15 units back.
        m_Session.Hold("Vertical", -1.0f, 1.0f);
        Assert.Equal(15.0f, -CameraPosition.z, 3);
    }

    [Fact]
    public void Doors_OpenTogetherOverTheirDurationAndDiscoverTheNextRoom()
    {
        Start(4);
        RoomController Next = Grid.GetNeighborRoom(Grid.GetRoom(0), App.ConnectionDirection.Right);
        DoorController Source = Door(Grid.GetRoom(0), App.ConnectionDirection.Right), Facing = Door(Next, App.ConnectionDirection.Left);
        // Two seconds to the right reach the door, and its prompt is written.
        Walk(2.0f);
        Assert.Contains("> Are you going to try to open the door now ? Press [Action #1] to proceed.", Shown());
        Assert.False(Next.gameObject.activeSelf);
        // One second after the press, the next room is active but both doors are still opening;
        // the extra 1.1 s passes the 2 s opening time.
        Act(1.0f);
        Assert.True(Next.gameObject.activeSelf);
        Assert.True(Source.IsOpening && Facing.IsOpening && !Next.IsActivated);
        m_Session.Run(1.1f);
        Assert.True(Source.IsOpened && Facing.IsOpened && Next.IsActivated);
        Assert.Contains("> It's done !", Shown());
        Walk(2.0f);
        Assert.Same(Next, PlayerRoom);
    }

    [Fact]
    public void Doors_WithNoRoomBeyondStayShut_ForceOpenOpensAtOnce()
    {
        Start(4);
        // The press at the bottom door gives only the refusal, because seed 4 has no room below
        // room 0, and the door stays shut.
        Walk(0.9f);
        Act(2.1f);
        Assert.Contains("> Sorry, but this door doesn't seem to be open !", Shown());
        Assert.False(Door(Grid.GetRoom(0), App.ConnectionDirection.Bottom).IsOpened);
        m_Session.Run(1.5f);
        Walk(-0.6f);
        DoorController Top = Door(Grid.GetRoom(0), App.ConnectionDirection.Top);
        // ForceOpen opens the door with no opening time, and the ladder prompt follows one frame
        // later.
        Assert.True(Top.ForceOpen());
        Assert.True(Top.IsOpened);
        m_Session.Run(Session.FrameLength);
        Assert.EndsWith("> Are you using ladder to go upward ? Press [Action #1] to proceed." + Environment.NewLine, Shown());
    }

    [Fact]
    public void Ladders_ClimbUpThroughATopDoorAndDownThroughABottomDoor()
    {
        Start(4);
        // 0.3 s of walking reaches the top door. The first Act opens it, and the second Act climbs
        // to the room above.
        Walk(0.3f);
        Act(3.5f);
        Assert.Contains("> Are you using ladder to go upward ? Press [Action #1] to proceed.", Shown());
        Act(4.0f);
        Assert.Same(Grid.GetNeighborRoom(Grid.GetRoom(0), App.ConnectionDirection.Top), PlayerRoom);
        // The room above lies 4 units higher, and the camera's y follows the player.
        Assert.Equal(4.0f, PlayerPosition.y);
        Assert.Equal(4.0f, CameraPosition.y);
        Assert.Contains("> Are you using ladder to go downward ? Press [Action #1] to proceed.", Shown());
        Act(4.0f);
        Assert.Same(Grid.GetRoom(0), PlayerRoom);
        // A path's final task may start a new path, whose own final task then runs too.
        bool ChainedTaskRan = false;
        var Player = m_Session.Player;
        Player.FollowPath(new[] { PlayerPosition }, () => Player.FollowPath(new[] { PlayerPosition }, () => ChainedTaskRan = true));
        // Both paths hold a single point at the player's own position, so 0.1 s is enough for both
        // final tasks.
        m_Session.Run(0.1f);
        Assert.True(ChainedTaskRan);
    }

    void EnterRecyclerRoom()
    {
        // With seed 0 this walks to room 0's right door, opens it, then walks 1.2 s more to stand
        // at the recycler in the next room.
        Start(0);
        Walk(2.0f);
        Act(3.5f);
        Walk(1.2f);
    }

    [Fact]
    public void Machines_SwitchOnAndOff_NotWithoutEnergy()
    {
        EnterRecyclerRoom();
        MachineController Recycler = PlayerRoom.Machine;
        Assert.Contains("> Are you switching on this machine ? Press [Action #1] to proceed.", Shown());
        Act(3.1f);
        Assert.True(Recycler.IsActivated);
        // Stepping away and back writes the machine's prompt again, now for switching it off.
        Walk(-0.4f);
        Walk(0.4f);
        Assert.Contains("> Are you switching off this Recycler ? Press [Action #1] to proceed.", Shown());
        Act(3.1f);
        Assert.False(Recycler.IsActivated);
        // Adding the negative of the current energy brings energy to 0.
        m_Session.Gameplay.SurvivalSystem.UpdateResource(App.Resource.Energy, -Survival(App.Resource.Energy));
        Walk(-0.4f);
        Walk(0.4f);
        Assert.Contains("> Sorry, not enough energy to use this machine !", Shown());
        Act(3.1f);
        Assert.False(Recycler.IsActivated);
    }

    [Fact]
    public void MissionEnd_ArtifactThenExitIsSuccess_AndOnceOnlyMachinesCantBeUndone()
    {
        Start(4);
        // Walking left first, to room 0's exit machine, shows that no activation is offered before
        // the artifact.
        Walk(-0.7f);
        Assert.DoesNotContain("activate", Shown());
        // Through the right door into room 1, the artifact room; the second Act activates its
        // machine.
        Walk(2.7f);
        Act(3.5f);
        Walk(1.2f);
        Act(3.5f);
        Assert.Equal(Gameplay.MissionState.ExitingStation, m_Session.Gameplay.CurrentMissionState);
        Walk(-0.4f);
        Walk(0.4f);
        Assert.Contains("> Artifact is already activated, it's impossible to undo it !", Shown());
        // Back to room 0's exit machine, which now offers activation; activating it loads the
        // Success scene.
        Walk(-3.4f);
        Assert.Contains("> Are you sure to activate this machine ? Press [Action #1] to proceed.", Shown());
        Act(3.5f);
        Assert.EndsWith("Scene loaded: Success" + Environment.NewLine, Shown());
    }

    [Fact]
    public void MissionEnd_OxygenRunningOutIsGameOver()
    {
        Start(4);
        // After 110 s with no action, oxygen has run out and the Game Over scene is loaded.
        m_Session.Run(110.0f);
        Assert.EndsWith("Scene loaded: Game Over" + Environment.NewLine, Shown());
    }

    [Fact]
    public void Resources_ExplorersAndRoomsUseThem_GaugesAndStatusBarFollow()
    {
        Start(4);
        float Energy = Survival(App.Resource.Energy), Oxygen = Survival(App.Resource.Oxygen);
        m_Session.Run(10.0f);
        // Over 10 s, oxygen falls by about 10 and energy by about 2; the ranges leave room for
        // frame timing.
        Assert.InRange(Oxygen - Survival(App.Resource.Oxygen), 9.0f, 11.0f);
        Assert.InRange(Energy - Survival(App.Resource.Energy), 1.0f, 3.0f);
        Assert.Contains(string.Format("Oxygen : {0:0}", Survival(App.Resource.Oxygen)), m_Session.Gameplay.StatusBarText.text);
        // The bar's x scale is oxygen over 100, so 85 oxygen gives 0.85.
        Assert.Equal(Survival(App.Resource.Oxygen) / 100.0f, Gauge(m_Session.Gameplay.ResourceGaugePanel, "Oxygen").BarImage.transform.localScale.x, 3);
        // Each gauge takes its warning from its own resource.
        m_Session.Gameplay.SurvivalSystem.UpdateResource(App.Resource.Energy, 10.0f - Survival(App.Resource.Energy));
        // Energy at 10 gives the energy gauge a warning, while one explorer added gives the
        // explorer bar a scale of 0.5 and no warning.
        m_Session.Gameplay.ExplorerTeam.UpdateResource(App.Resource.ExplorerCount, 1.0f);
        Assert.True(Gauge(m_Session.Gameplay.ResourceGaugePanel, "Energy").WarningLevel > 0.0f);
        Assert.Equal(0.0f, Gauge(m_Session.Gameplay.ExplorerTeamPanel, "Explorers").WarningLevel);
        Assert.Equal(0.5f, Gauge(m_Session.Gameplay.ExplorerTeamPanel, "Explorers").BarImage.transform.localScale.x);
    }

    [Fact]
    public void Resources_RunningMachinesChangeThem_AndStopWhenEnergyRunsOut()
    {
        EnterRecyclerRoom();
        Act(3.1f);
        float Energy = Survival(App.Resource.Energy), Oxygen = Survival(App.Resource.Oxygen);
        m_Session.Run(5.0f);
        // With the recycler on for 5 s, oxygen rises by 3 to 6 and energy falls by 4 to 8.
        Assert.InRange(Survival(App.Resource.Oxygen) - Oxygen, 3.0f, 6.0f);
        Assert.InRange(Energy - Survival(App.Resource.Energy), 4.0f, 8.0f);
        // Energy left at 1 is used up within 1.5 s; it stops at 0 and the machine is switched off.
        m_Session.Gameplay.SurvivalSystem.UpdateResource(App.Resource.Energy, 1.0f - Survival(App.Resource.Energy));
        m_Session.Run(1.5f);
        Assert.Equal(0.0f, Survival(App.Resource.Energy));
        Assert.False(PlayerRoom.Machine.IsActivated);
    }

    [Fact]
    public void Explorers_ALongerTrailSpawnsThemInRoomZeroAndTheyFollowIt()
    {
        Start(4);
        // The player opens room 0's right door, crosses room 1, opens the door to room 3 and walks
        // in; this trail gives one explorer in room 0.
        Walk(2.0f);
        Act(3.5f);
        Walk(3.4f);
        Act(3.5f);
        Walk(2.0f);
        AnyCharacterController First = Assert.Single(Explorers);
        Assert.Same(Grid.GetRoom(0), Grid.GetRoom(First.transform.position));
        Assert.Contains("Explorers : 1", m_Session.Gameplay.StatusBarText.text);
        // Opening the next door and climbing into room 4 adds a second explorer; after 8 s the
        // first explorer has reached room 3.
        Act(3.5f);
        Act(4.0f);
        Assert.Equal(2, Explorers.Length);
        Assert.Contains("Explorers : 2", m_Session.Gameplay.StatusBarText.text);
        m_Session.Run(8.0f);
        Assert.Same(Grid.GetRoom(3), Grid.GetRoom(First.transform.position));
    }

    [Fact]
    public void Explorers_TrailIsCutWhenThePlayerGoesBack()
    {
        Start(4);
        // The player opens the right door and steps into room 1, then walks back past room 0 and
        // opens the door to room 6; going back cuts the trail, so no explorer appears.
        Walk(2.0f);
        Act(3.5f);
        Walk(2.0f);
        Walk(-5.0f);
        Act(3.5f);
        Walk(-2.0f);
        Assert.Same(Grid.GetRoom(6), PlayerRoom);
        Assert.Empty(Explorers);
    }

    [Fact]
    public void ActionPanel_ATimedBarLoopsOverItsDuration()
    {
        Start(4);
        Gameplay.ActionPanelManager Panel = m_Session.Gameplay.ActionPanel;
        // Over 60 frames the 0.5 s bar nears 1 and, at least once, drops by more than 0.5 from one
        // frame to the next, so it starts again rather than staying full.
        Panel.DisplayMessage(0.5f, Color.white, "Waiting {0}", 1);
        float[] Values = Enumerable.Range(0, 60).Select(Frame => { m_Session.Run(Session.FrameLength); return Panel.ProgressBarValue; }).ToArray();
        Assert.Equal("Waiting 1", Panel.MessageText.text);
        Assert.True(Values.Max() > 0.95f);
        Assert.Contains(Enumerable.Range(1, 59), Frame => Values[Frame] < Values[Frame - 1] - 0.5f);
        // A message with no duration sets the bar to 0.
        Panel.DisplayMessage(Color.white, "No bar");
        m_Session.Run(Session.FrameLength);
        Assert.Equal(0.0f, Panel.ProgressBarValue);
    }

    [Fact]
    public void ResourceData_KeepsValuesInBoundsAndTellsTheirState()
    {
        var Data = ScriptableObject.CreateInstance<ResourceData>();
        Data.Bounds = new FloatRange { Minimum = 0.0f, Maximum = 100.0f };
        Data.WarningThreshold = 20.0f;
        Data.DeadThreshold = 0.0f;
        // Values are clamped to Bounds: 150 gives 100, and -5 gives 0.
        Assert.Equal(100.0f, Data.ValidateValue(150.0f));
        Assert.Equal(0.0f, Data.ValidateValue(-5.0f));
        // Warning runs from the threshold of 20, with 20 itself included, down to just above 0; 0
        // is Dead.
        Assert.Equal(new[] { App.ResourceState.Normal, App.ResourceState.Warning, App.ResourceState.Warning, App.ResourceState.Dead }, new[] { 20.5f, 20.0f, 0.5f, 0.0f }.Select(Data.GetState));
        // The warning level goes from 0 at 20 to 1 at 0, so 10 gives 0.5; above 20 it stays at 0.
        Assert.Equal(new[] { 0.0f, 0.0f, 0.5f, 1.0f }, new[] { 50.0f, 20.0f, 10.0f, 0.0f }.Select(Data.GetWarningLevel));
    }

    [Fact]
    public void ResourceUpdater_CountsEachPeriodPerDefinitionAndRestartsOnReset()
    {
        var Rate = new[] { new App.ResourceTimeUpdaterDefinition { Resource = App.Resource.Oxygen, Value = 2.0f, Period = 1.0f } };
        var None = new App.ResourceTimeUpdaterDefinition[0];
        var Increments = App.AllResources.ToDictionary(Resource => Resource, Resource => 0.0f);
        var Updater = new App.ResourceUpdater();
        // Each step runs one 0.6 s engine frame and then updates with a multiplier of 3.
        Func<App.ResourceTimeUpdaterDefinition[], App.ResourceTimeUpdaterDefinition[], float> Step = (Consumptions, Productions) =>
        {
            Engine.RunFrame(0.6f);
            Updater.UpdateIncrements(Increments, Consumptions, Productions, 3.0f);
            return Increments[App.Resource.Oxygen];
        };
        // With a 1 s period, no period has passed at 0.6 s, so the increment is 0. At 1.2 s one
        // period passes, and 2 times 3 is taken off, giving -6.
        Assert.Equal(0.0f, Step(Rate, None));
        Assert.Equal(-6.0f, Step(Rate, None));
        // With the definition moved to the productions, this step adds nothing.
        Assert.Equal(-6.0f, Step(None, Rate));
        // Reset does not clear the increments, but it restarts the count: 0.6 s later there is no
        // change, and at 1.2 s another 6 is taken off.
        Updater.Reset();
        Assert.Equal(-6.0f, Step(Rate, None));
        Assert.Equal(-12.0f, Step(Rate, None));
    }
}
