/*
 * Runs one mission in a generated station of rooms and drives its on-screen feedback. After the
 * room grid reports ready, the player character is spawned in room 0. Sensor enter events store a
 * single pending action (a door, a ladder or a machine), which the Update loop runs when "Action
 * #1" is pressed, using chains of timed tasks that keep the character busy. Each frame while the
 * grid is ready, resource increments from the explorer team, active rooms and their active
 * machines are applied to the survival system and the team, whose change events refresh the gauges
 * and status bar. LateUpdate records the rooms the player passes through, spawns explorer
 * characters and moves them along that trail. Mission states advance from approaching the station,
 * to searching for the artifact, to exiting; the outcome is shown by loading a result scene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Gameplay : MonoBehaviour
{
	#region Nested Types

	/// <summary>
	/// Signature for handlers that receive this Gameplay instance.
	/// </summary>
	public delegate void GameplayEventMethod(Gameplay Gameplay);

	/// <summary>
	/// Colours for each stage of an action: the prompt, the running step, and the success or
	/// failure result.
	/// </summary>
	[System.Serializable]
	public class ActionPanelSettings
	{
		public Color						PendingActionColor;
		public Color						ExecutingActionColor;
		public Color						SuccessfulActionColor;
		public Color						FailedActionColor;
	}

	/// <summary>
	/// Drives the message panel: a background image, a message text and a progress bar whose fill
	/// is the X scale of its image. Initialize must run before any other member, because it caches
	/// the panel root that the other methods show and hide.
	/// </summary>
	[System.Serializable]
	public class ActionPanelManager
	{
		#region Fields

		private Transform					m_Root;
		/// <summary>
		/// NaN means no timed bar. A positive duration makes the bar fill from 0 to 1 over that
		/// many seconds and then start over.
		/// </summary>
		private float						m_ProgressBarDuration;
		private float						m_ProgressBarStartTime;
		private float						m_ProgressBarEndTime;
		private float						m_ProgressBarValue;

		public Image						BackgroundImage;
		public Image						ProgressBarImage;
		public Text							MessageText;

		#endregion

		#region Properties

		/// <summary>
		/// The getter reads the bar's actual X scale. The setter clamps to 0..1 and writes the
		/// scale only when the value differs from the cached one.
		/// </summary>
		public float						ProgressBarValue
		{
			get
			{
				return (ProgressBarImage.transform.localScale.x);
			}
			set
			{
				value = Mathf.Clamp01(value);
				if (value != m_ProgressBarValue)
				{
					m_ProgressBarValue = value;

					var scale = ProgressBarImage.transform.localScale;
					scale.x = m_ProgressBarValue;
					ProgressBarImage.transform.localScale = scale;
				}
			}
		}

		#endregion

		#region Methods

		public void Initialize()
		{
			m_ProgressBarDuration = float.NaN;
			// Seeding the cache with 1 makes the assignment below count as a change, so the bar's
			// scale is really written as 0 even if the cached value was already 0.
			m_ProgressBarValue = 1.0f;
			ProgressBarValue = 0.0f;

			// The root is the background image's parent, so hiding it also hides the bar and the
			// text.
			m_Root = BackgroundImage.transform.parent;
			m_Root.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows a message with no running bar. Text and Arguments go through string.Format, so
		/// literal braces in Text must be doubled.
		/// </summary>
		public void DisplayMessage(Color BackgroundColor, string Text, params object[] Arguments)
		{
			m_ProgressBarDuration = float.NaN;
			ProgressBarValue = 0.0f;
			BackgroundImage.color = BackgroundColor;
			// The bar takes the background hue with full alpha, so it reads as an opaque version
			// of a possibly translucent background.
			ProgressBarImage.color = new Color(BackgroundColor.r, BackgroundColor.g, BackgroundColor.b);
			MessageText.text = string.Format(Text, Arguments);
			m_Root.gameObject.SetActive(true);
		}

		/// <summary>
		/// A duration of zero or less behaves like the overload without a duration.
		/// </summary>
		public void DisplayMessage(float ProgressBarDuration, Color BackgroundColor, string Text, params object[] Arguments)
		{
			m_ProgressBarDuration = ProgressBarDuration > 0.0f ? ProgressBarDuration : float.NaN;
			// Setting the end time in the past makes the next Update take its restart branch, so
			// each cycle begins on that frame. Example: a 0.8 s bar shown at time 10 starts at the
			// next frame's time t and ends at t + 0.8; at t + 0.4 the bar is at 0.5.
			if (!float.IsNaN(m_ProgressBarDuration)) m_ProgressBarEndTime = Time.time - 1.0f;
			ProgressBarValue = 0.0f;
			BackgroundImage.color = BackgroundColor;
			ProgressBarImage.color = new Color(BackgroundColor.r, BackgroundColor.g, BackgroundColor.b);
			MessageText.text = string.Format(Text, Arguments);
			m_Root.gameObject.SetActive(true);
		}

		public void Hide()
		{
			m_ProgressBarDuration = float.NaN;
			m_Root.gameObject.SetActive(false);
		}

		/// <summary>
		/// Must be called every frame; Gameplay.Update does this as its last step.
		/// </summary>
		public void Update()
		{
			if (float.IsNaN(m_ProgressBarDuration))
			{
				ProgressBarValue = 0.0f;
			}
			else if (Time.time <= m_ProgressBarEndTime)
			{
				ProgressBarValue = Mathf.InverseLerp(m_ProgressBarStartTime, m_ProgressBarEndTime, Time.time);
			}
			else
			{
				m_ProgressBarStartTime = Time.time;
				m_ProgressBarEndTime = m_ProgressBarStartTime + m_ProgressBarDuration;
				ProgressBarValue = 0.0f;
			}
		}

		#endregion
	}

	/// <summary>
	/// Mission progression, in order. The last two states choose the result scene.
	/// </summary>
	public enum MissionState
	{
		ApprochingStation,
		SearchingArtifact,
		ExitingStation,
		SuccessfulMission,
		FailedMission
	}

	/// <summary>
	/// Kind of action waiting for "Action #1". Each kind carries the matching context class below.
	/// </summary>
	public enum PendingActionType
	{
		None,
		OpenDoorWithSuccess,
		OpenDoorWithFailure,
		UseLadderUpward,
		UseLadderDownward,
		SwitchMachineOnOff
	}

	/// <summary>
	/// An action waiting for confirmation: its type plus a context object.
	/// </summary>
	public class PendingAction
	{
		#region Properties

		/// <summary>
		/// A shared instance meaning "nothing pending", so m_PendingAction never has to be null.
		/// </summary>
		public static PendingAction	None
		{
			get
			{
				return (s_None);
			}
		}

		public PendingActionType	Type
		{
			get;
			private set;
		}

		public object				Context
		{
			get;
			private set;
		}

		#endregion

		#region Constructor

		public			PendingAction(PendingActionType Type, object Context)
		{
			this.Type = Type;
			this.Context = Context;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the context cast to T, or default(T) (null for the context classes) when it is
		/// null or of another type.
		/// </summary>
		public T		GetContext<T>()
		{
			return (((Context != null) && (Context is T)) ? (T)Context : default(T));
		}

		#endregion

		#region Static Variables

		static PendingAction		s_None = new PendingAction(PendingActionType.None, null);

		#endregion
	}

	/// <summary>
	/// Everything a door action needs: the sensor pair that triggered it, the door and room the
	/// player stands at, and, for a door that can open, the neighbouring room and its facing door.
	/// The last two are null for the failure case.
	/// </summary>
	public class OpenDoorContext
	{
		#region Properties

		public SensorEmitter		Emitter
		{
			get;
			private set;
		}

		public SensorDetector		Detector
		{
			get;
			private set;
		}

		public RoomController		SourceRoom
		{
			get;
			private set;
		}

		public DoorController		SourceDoor
		{
			get;
			private set;
		}

		public RoomController		TargetRoom
		{
			get;
			private set;
		}

		public DoorController		TargetDoor
		{
			get;
			private set;
		}

		#endregion

		#region Constructor

		public		OpenDoorContext(SensorEmitter Emitter, SensorDetector Detector, RoomController SourceRoom, DoorController SourceDoor, RoomController TargetRoom, DoorController TargetDoor)
		{
			this.Emitter = Emitter;
			this.Detector = Detector;
			this.SourceRoom = SourceRoom;
			this.SourceDoor = SourceDoor;
			this.TargetRoom = TargetRoom;
			this.TargetDoor = TargetDoor;
		}

		#endregion
	}

	/// <summary>
	/// Waypoints the player follows along a ladder.
	/// </summary>
	public class UseLadderContext
	{
		#region Properties

		public Transform[]			Path
		{
			get;
			private set;
		}

		#endregion

		#region Constructor

		public		UseLadderContext(Transform[] Path)
		{
			this.Path = Path;
		}

		#endregion
	}

	/// <summary>
	/// The machine to toggle and the room that holds it.
	/// </summary>
	public class SwitchMachineContext
	{
		#region Properties

		public RoomController		Room
		{
			get;
			private set;
		}

		public MachineController	Machine
		{
			get;
			private set;
		}

		#endregion

		#region Constructor

		public		SwitchMachineContext(RoomController Room, MachineController Machine)
		{
			this.Room = Room;
			this.Machine = Machine;
		}

		#endregion
	}

	#endregion

	#region Fields

	public Text								StatusBarText;

	/// <summary>
	/// Panels that hold the two rows of gauges: survival resources and explorer team resources.
	/// </summary>
	public Graphic							ResourceGaugePanel;
	public Graphic							ExplorerTeamPanel;
	public ActionPanelManager				ActionPanel;
	public ActionPanelSettings				SettingsForActionPanel;
	public float							GaugeSpacing;
	public GaugeController					GaugePrefab;

	public SurvivalSystemController			SurvivalSystem;
	public ExplorerTeamController			ExplorerTeam;
	public RoomGridManager					RoomGrid;
	/// <summary>
	/// Prefab spawned in room 0 once the grid is ready.
	/// </summary>
	public AnyCharacterController			PlayerCharacterPrefab;
	/// <summary>
	/// Depth at which player and explorer characters are placed and kept.
	/// </summary>
	public float							ZaxisForPlayerCharacter;
	public PlayerCameraController			PlayerCamera;
	public float							ScrollWheelSensitivity;
	public AnyCharacterController			ExplorerCharacterPrefab;

	/// <summary>
	/// Read from PlayerPrefs. A higher ratio makes the player slower.
	/// </summary>
	private float							m_DifficultyRatio;
	/// <summary>
	/// One gauge per resource, shared by both systems. Null until InitializeUI first runs.
	/// </summary>
	private Dictionary<App.Resource, GaugeController>
											m_ResourceGauges;
	/// <summary>
	/// Holds a value for every resource in App.AllResources. It is reused each frame: zeroed, then
	/// filled by the increment producers.
	/// </summary>
	private Dictionary<App.Resource, float>	m_ResourceValueIncrements;
	private AnyCharacterController			m_PlayerCharacter;
	/// <summary>
	/// Backing field for the PlayerCharacterIsCurrentlyBusy property. While it is set, Update does
	/// not apply horizontal input.
	/// </summary>
	private bool							m_PlayerCharacterIsCurrentlyBusy;
	/// <summary>
	/// Never null: PendingAction.None is used when there is no action to confirm.
	/// </summary>
	private PendingAction					m_PendingAction;
	/// <summary>
	/// Runs the delayed callbacks that chain the timed action steps. It is disposed in OnDestroy.
	/// </summary>
	private Tools.DelayedTaskManager		m_DelayedTaskManager;
	private MissionState					m_CurrentMissionState;

	/// <summary>
	/// Parallel to m_ExplorerRooms: index i gives each explorer and the room it was last sent to.
	/// </summary>
	private List<AnyCharacterController>	m_ExplorerCharacters;
	private List<RoomController>			m_ExplorerRooms;

	/// <summary>
	/// Rooms the player has visited, in order and without repeats. Backtracking cuts the list back
	/// to the room re-entered.
	/// </summary>
	private List<RoomController>			m_ArianeString;

	#endregion

	#region Properties

	public float							DifficultyRatio
	{
		get
		{
			return (m_DifficultyRatio);
		}
	}

	public MissionState						CurrentMissionState
	{
		get
		{
			return (m_CurrentMissionState);
		}
	}

	#endregion

	#region Event Methods

	/// <summary>
	/// Builds the gauges and hooks them to resource events. It can be called again: existing gauges
	/// are destroyed first.
	/// </summary>
	public void								InitializeUI()
	{
		if (m_ResourceGauges != null)
		{
			foreach (var Gauge in m_ResourceGauges.Values) Destroy(Gauge.gameObject);
		}

		// The gauge width is taken from the rectangle that holds all graphics in the prefab: the
		// minimum of their min corners and the maximum of their max corners.
		var GroupeWidth = GaugePrefab.GetComponentsInChildren<Graphic>().Select(Element => Element.rectTransform.rect).Aggregate((R1, R2) => Rect.MinMaxRect(Mathf.Min(R1.min.x, R2.min.x), Mathf.Min(R1.min.y, R2.min.y), Mathf.Max(R1.max.x, R2.max.x), Mathf.Max(R1.max.y, R2.max.y))).width;
		// Two passes. Pass 0 lays survival gauges to the left of the panel origin; pass 1 lays
		// team gauges to the right. Example: width 40, spacing 10 and 3 survival resources give X
		// = -110, -60 and -10, while team gauges sit at 40, 90, 140 and so on.
		m_ResourceGauges = new Dictionary<App.Resource, GaugeController>();
		for (int i=0; i<2; ++i)
		{
			var ContainerPanel = (i == 0) ? ResourceGaugePanel : ExplorerTeamPanel;
			var GaugeCount = (i == 0) ? SurvivalSystem.Data.Resources.Length : ExplorerTeam.Data.Resources.Length;
			var ContainerHeight = ContainerPanel.rectTransform.rect.height;
			var Offset = GroupeWidth + GaugeSpacing;
			var X = (i == 0) ? GroupeWidth - Offset * GaugeCount : GroupeWidth;
			var Y = -ContainerHeight * 0.5f;

			for (int j=0; j<GaugeCount; ++j)
			{
				var Resource = (i == 0) ? SurvivalSystem.Data.Resources[j].Resource : ExplorerTeam.Data.Resources[j].Resource;
				GaugeController Gauge;
				// A resource that already has a gauge, from either system, is skipped, but X still
				// advances and leaves an empty slot.
				if (!m_ResourceGauges.TryGetValue(Resource, out Gauge))
				{
					Gauge = Instantiate(GaugePrefab, ContainerPanel.transform).GetComponent<GaugeController>();
					Gauge.transform.localPosition = new Vector3(X, Y, 0.0f);
					if (i == 0)
					{
						Gauge.Initialize(SurvivalSystem.Data.Resources[j], SurvivalSystem[j]);
					}
					else
					{
						Gauge.Initialize(ExplorerTeam.Data.Resources[j], ExplorerTeam[j]);
					}
					m_ResourceGauges.Add(Resource, Gauge);
				}
				X += Offset;
			}
		}

		UpdateStatusBar();

		// Value changes refresh the matching gauge and the status bar.
		SurvivalSystem.OnResourceValueChanged += (Resource, PreviousValue, NewValue) => UpdateResourceDisplay(Resource, true);
		SurvivalSystem.OnResourceStateChanged += (Resource, PreviousState, NewState) =>
		{
			// Any survival resource reaching Dead fails the mission at once and loads the game
			// over scene.
			if (NewState == App.ResourceState.Dead)
			{
				m_CurrentMissionState = MissionState.FailedMission;
				ExecuteNextScene();
			}
			else if (NewState == App.ResourceState.Normal)
			{
				GaugeController Gauge;
				if (m_ResourceGauges.TryGetValue(Resource, out Gauge))
				{
					Gauge.WarningLevel = 0.0f;
				}
			}
		};

		ExplorerTeam.OnResourceValueChanged += (Resource, PreviousValue, NewValue) => UpdateResourceDisplay(Resource, false);
		ExplorerTeam.OnResourceStateChanged += (Resource, PreviousState, NewState) => {};
	}

	#endregion

	#region Methods

	/// <summary>
	/// Setter acts only on a change. Becoming busy zeroes the player's throttle, which then stays
	/// at zero because Update stops writing input to it.
	/// </summary>
	private bool			PlayerCharacterIsCurrentlyBusy
	{
		get
		{
			return (m_PlayerCharacterIsCurrentlyBusy);
		}
		set
		{
			if (m_PlayerCharacterIsCurrentlyBusy != value)
			{
				m_PlayerCharacterIsCurrentlyBusy = value;
				if (m_PlayerCharacterIsCurrentlyBusy && (m_PlayerCharacter != null))
				{
					m_PlayerCharacter.MotionThrottle = 0.0f;
				}
			}
		}
	}

	/// <summary>
	/// Looks up the resource's index in the chosen system. If the resource is missing (index below
	/// zero) or has no gauge, only the status bar is refreshed.
	/// </summary>
	private void			UpdateResourceDisplay(App.Resource Resource, bool ForSurvivalSystem)
	{
		var Index = ForSurvivalSystem ? SurvivalSystem.GetResourceIndex(Resource) : ExplorerTeam.GetResourceIndex(Resource);
		GaugeController Gauge;
		if ((Index >= 0) && m_ResourceGauges.TryGetValue(Resource, out Gauge))
		{
			Gauge.Value = ForSurvivalSystem ? SurvivalSystem[Index] : ExplorerTeam[Index];
			// The warning level is read from the gauge's own resource, in its own system.
			Gauge.WarningLevel = ForSurvivalSystem ? SurvivalSystem.Data.Resources[Index].GetWarningLevel(SurvivalSystem[Index]) : ExplorerTeam.Data.Resources[Index].GetWarningLevel(ExplorerTeam[Index]);
		}
		UpdateStatusBar();
	}

	/// <summary>
	/// Rebuilds the whole bar: team resources first, then survival ones, each as "ShortName :
	/// value" with the value rounded to a whole number and joined by " | ".
	/// </summary>
	private void			UpdateStatusBar()
	{
		var Builder = new StringBuilder();
		for (int i=0, ResourceCount=ExplorerTeam.Data.Resources.Length; i<ResourceCount; ++i)
		{
			if (Builder.Length > 0) Builder.Append(" | ");
			Builder.AppendFormat("{0} : {1:0}", ExplorerTeam.Data.Resources[i].ShortName, ExplorerTeam[i]);
		}
		for (int i=0, ResourceCount=SurvivalSystem.Data.Resources.Length; i<ResourceCount; ++i)
		{
			if (Builder.Length > 0) Builder.Append(" | ");
			Builder.AppendFormat("{0} : {1:0}", SurvivalSystem.Data.Resources[i].ShortName, SurvivalSystem[i]);
		}
		StatusBarText.text = Builder.ToString();
	}

	/// <summary>
	/// Resets the grid and resources and starts grid creation. The rest of the setup waits for the
	/// grid's OnGridReady handler, registered in Awake.
	/// </summary>
	private void			StartMission()
	{
		RoomGrid.DestroyGrid();
		SurvivalSystem.ResetResources();
		ActionPanel.DisplayMessage(0.8f, SettingsForActionPanel.ExecutingActionColor, "Searching for a submarine station to explore...");
		m_CurrentMissionState = MissionState.ApprochingStation;
		RoomGrid.CreateGrid();
	}
	
	/// <summary>
	/// Tears down the mission: frees the camera, destroys the player and all explorers, clears the
	/// room lists and destroys the grid.
	/// </summary>
	private void			EndMission()
	{
		PlayerCamera.Unstick();
		PlayerCamera.Target = null;

		if (m_PlayerCharacter != null)
		{
			Destroy(m_PlayerCharacter.gameObject);
			m_PlayerCharacter = null;
			PlayerCharacterIsCurrentlyBusy = true;
		}

		foreach (var Character in m_ExplorerCharacters)
		{
			Destroy(Character.gameObject);
		}
		m_ExplorerCharacters.Clear();
		m_ExplorerRooms.Clear();
		m_ArianeString.Clear();

		RoomGrid.DestroyGrid();
	}

	/// <summary>
	/// Ends the scene according to the mission state. Any state other than success or failure loads
	/// "Aborted".
	/// </summary>
	private void			ExecuteNextScene()
	{
		// The field is written directly and the throttle is set here instead, when the player
		// character exists: a resource may die before the grid is ready.
		m_PlayerCharacterIsCurrentlyBusy = true;
		if (m_PlayerCharacter != null) m_PlayerCharacter.MotionThrottle = 0.0f;
		if (m_CurrentMissionState == MissionState.SuccessfulMission)
		{
			SceneManager.LoadScene("Success");
		}
		else if (m_CurrentMissionState == MissionState.FailedMission)
		{
			SceneManager.LoadScene("Game Over");
		}
		else
		{
			SceneManager.LoadScene("Aborted");
		}
	}

	/// <summary>
	/// Adds one explorer in room 0 and returns whether it did. It refuses at the resource's maximum
	/// or when room 0 is missing. It raises the explorer count resource by 1 only when the count
	/// already equals the number of spawned explorers, and refuses if that raise is rejected.
	/// Example: with the resource at 3 and 2 explorers spawned, a third spawns with no raise.
	/// </summary>
	private bool			GenerateNewExplorerCharacter()
	{
		var ExplorerCountResource = ExplorerTeam.Data.Resources.FirstOrDefault(Resource => (Resource.Resource == App.Resource.ExplorerCount));
		if (m_ExplorerCharacters.Count == (int)ExplorerCountResource.Bounds.Maximum) return (false);
		var Room = RoomGrid.GetRoom(0);
		if (Room == null) return (false);
		if ((m_ExplorerCharacters.Count == (int)ExplorerTeam[App.Resource.ExplorerCount]) && !ExplorerTeam.UpdateResource(App.Resource.ExplorerCount, 1.0f)) return (false);

		var Character = Instantiate(ExplorerCharacterPrefab).GetComponent<AnyCharacterController>();
        Character.transform.position = Room.transform.position + Vector3.forward * ZaxisForPlayerCharacter;
		// Random yaw, so new explorers face different ways.
		Character.transform.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
		Character.gameObject.SetActive(true);
		m_ExplorerCharacters.Add(Character);
		m_ExplorerRooms.Add(Room);

		return (true);
	}

    #endregion

    #region Event Methods

    /// <summary>
    /// Resets all state, registers the grid-ready setup and subscribes to the static sensor events.
    /// </summary>
    private void	Awake()
	{
		m_DifficultyRatio = PlayerPrefs.GetFloat("Global Difficulty Ratio", 0.5f);
		m_CurrentMissionState = MissionState.ApprochingStation;
		m_DelayedTaskManager = new Tools.DelayedTaskManager(this);
		m_PendingAction = PendingAction.None;
		PlayerCharacterIsCurrentlyBusy = false;
		m_ResourceGauges = null;
		m_ResourceValueIncrements = new Dictionary<App.Resource, float>();
		foreach (var Resource in App.AllResources) m_ResourceValueIncrements.Add(Resource, 0.0f);
		m_PlayerCharacter = null;
		m_ExplorerCharacters = new List<AnyCharacterController>();
		m_ExplorerRooms = new List<RoomController>();
		m_ArianeString = new List<RoomController>();

		// The player stays busy until the grid-ready chain spawns the player character.
		PlayerCharacterIsCurrentlyBusy = true;
		// Once the grid is ready, an announcement shows for 2 s. After that the mission enters the
		// artifact search, room 0 is revealed, the player is spawned slightly above room 0 and the
		// camera follows it.
		RoomGrid.OnGridReady += (Grid) =>
		{
			ActionPanel.DisplayMessage(2.0f, SettingsForActionPanel.SuccessfulActionColor, "A submarine station is found. Time to start to explore...");
			m_DelayedTaskManager.Start(2.0f, () =>
			{
				m_CurrentMissionState = MissionState.SearchingArtifact;
				ActionPanel.Hide();
				RoomGrid.GetRoom(0).Discover(0.0f);

				m_PlayerCharacter = Instantiate(PlayerCharacterPrefab).GetComponent<AnyCharacterController>();
				// The default ratio of 0.5 gives speed 0.5; a ratio of 0.2 gives 0.8.
				m_PlayerCharacter.SpeedRatio = 1.0f - m_DifficultyRatio;
				m_PlayerCharacter.transform.position = RoomGrid.GetRoom(0).transform.position + Vector3.up * 0.05f + Vector3.forward * ZaxisForPlayerCharacter;
				m_PlayerCharacter.gameObject.SetActive(true);
				m_PlayerCharacter.StickTo(ZaxisForPlayerCharacter);

				PlayerCamera.Target = CameraTarget.GetTarget(m_PlayerCharacter);
				PlayerCamera.StickTo(RoomGrid.GetRoom(0).transform.position.x);

				PlayerCharacterIsCurrentlyBusy = false;
			});
		};

		// These events are static, so the handlers are removed in OnDestroy. Without that, they
		// would still be called on this object after it is destroyed.
		SensorDetector.OnAnyEnter += SensorDetector_OnAnyEnter;
		SensorDetector.OnAnyExit += SensorDetector_OnAnyExit;
	}

	/// <summary>
	/// Turns what the player walks into into one pending action and a prompt. A closed door that is
	/// not opening gives an open attempt. An open or opening top or bottom door gives a ladder
	/// move. A switchable machine gives a toggle or a one-time activation. Any other detector
	/// leaves the pending action unchanged.
	/// </summary>
	private void	SensorDetector_OnAnyEnter(SensorEmitter Emitter, SensorDetector Detector)
	{
		Debug.LogFormat("Sensor detection : {0} enters {1}", Emitter.name, Detector.name);

		var Door = Detector.GetComponent<DoorController>();
		if (Door != null)
		{
			if (!Door.IsOpened && !Door.IsOpening)
			{
				var Room = RoomGrid.GetRoom(Door.transform.position);
				if (Room != null)
				{
					var NeighborRoom = RoomGrid.GetNeighborRoom(Room, Door.Direction);
					var OperationCanSucceed = false;
					// The door can open only when the neighbour room has a door facing back in the
					// matching direction. Otherwise the failure branch is offered.
					if (NeighborRoom != null)
					{
						var TargetDirection = App.GetCompatible(Door.Direction);
						var NeighborDoor = NeighborRoom.GetComponentsInChildren<DoorController>(true).FirstOrDefault(AnyDoor => (AnyDoor.Direction == TargetDirection));
						if (NeighborDoor != null)
						{
							OperationCanSucceed = true;
							ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you going to try to open the door now ? Press [Action #1] to proceed.");
							m_PendingAction = new PendingAction(PendingActionType.OpenDoorWithSuccess, new OpenDoorContext(Emitter, Detector, Room, Door, NeighborRoom, NeighborDoor));
						}
					}
					if (!OperationCanSucceed)
					{
						ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you going to try to open the door now ? Press [Action #1] to proceed.");
						m_PendingAction = new PendingAction(PendingActionType.OpenDoorWithFailure, new OpenDoorContext(Emitter, Detector, Room, Door, null, null));
					}
				}
			}
			else
			{
				var Direction = Door.Direction;
				if (Direction == App.ConnectionDirection.Top)
				{
					ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you using ladder to go upward ? Press [Action #1] to proceed.");
					m_PendingAction = new PendingAction(PendingActionType.UseLadderUpward, new UseLadderContext(Door.PathUpward));
				}
				else if (Direction == App.ConnectionDirection.Bottom)
				{
					ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you using ladder to go downward ? Press [Action #1] to proceed.");
					m_PendingAction = new PendingAction(PendingActionType.UseLadderDownward, new UseLadderContext(Door.PathDownward));
				}
			}
		}
		else
		{
			var Machine = Detector.GetComponent<MachineController>();
			// A machine that cannot be switched is ignored.
			if ((Machine != null) && Machine.Data.CanBeSwitchedOnOff)
			{
				var Room = RoomGrid.GetRoom(Machine.transform.position);
				if (Room != null)
				{
					// An energy-dependent machine with the energy resource at exactly zero only
					// shows a refusal; no action is stored.
					if (Machine.Data.NeedEnergyToBeActive && SurvivalSystem[App.Resource.Energy] == 0.0f)
					{
						ActionPanel.DisplayMessage(SettingsForActionPanel.FailedActionColor, "Sorry, not enough energy to use this machine !");
					}
					else if (Machine.Data.CanBeActivatedOnlyOnce)
					{
						if (Machine.IsActivated)
						{
							ActionPanel.DisplayMessage(SettingsForActionPanel.FailedActionColor, "{0} is already activated, it's impossible to undo it !", Machine.Data.ShortName);
						}
						else
						{
							var UserAction = false;
							// The artifact can be activated only during the search, and the exit
							// only after the artifact. Other one-time machines can be activated at
							// any time.
							if (Machine.Data.IsArtifact)
							{
								if (m_CurrentMissionState == MissionState.SearchingArtifact) UserAction = true;
							}
							else if (Machine.Data.IsExit)
							{
								if (m_CurrentMissionState == MissionState.ExitingStation) UserAction = true;
							}
							else
							{
								UserAction = true;
							}

							if (UserAction)
							{
								ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you sure to activate this machine ? Press [Action #1] to proceed.");
								m_PendingAction = new PendingAction(PendingActionType.SwitchMachineOnOff, new SwitchMachineContext(Room, Machine));
							}
						}
					}
					else
					{
						// The prompt names the machine when it is on, and says "machine" when it
						// is off.
						ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you switching {0} this {1} ? Press [Action #1] to proceed.", Machine.IsActivated ? "off" : "on", Machine.IsActivated ? Machine.Data.ShortName : "machine");
						m_PendingAction = new PendingAction(PendingActionType.SwitchMachineOnOff, new SwitchMachineContext(Room, Machine));
					}
				}
			}
		}
	}

	/// <summary>
	/// Leaving any sensor hides the panel and drops the pending action, so a prompt never outlives
	/// the contact that caused it.
	/// </summary>
	private void SensorDetector_OnAnyExit(SensorEmitter Emitter, SensorDetector Detector)
	{
		Debug.LogFormat("Sensor detection : {0} exits {1}", Emitter.name, Detector.name);

		ActionPanel.Hide();
		m_PendingAction = PendingAction.None;
	}

	private void	OnDestroy()
	{
		m_DelayedTaskManager.Dispose();
		SensorDetector.OnAnyEnter -= SensorDetector_OnAnyEnter;
		SensorDetector.OnAnyExit -= SensorDetector_OnAnyExit;
	}

	/// <summary>
	/// Order matters: the panel must be initialized before StartMission shows a message on it, and
	/// the gauges must exist before resource events fire.
	/// </summary>
	private void	Start()
	{
		ActionPanel.Initialize();
		InitializeUI();
		StartMission();
	}

	/// <summary>
	/// Handles zoom and movement input, runs a confirmed action, simulates resources and advances
	/// the panel bar.
	/// </summary>
	private void	Update()
	{
		if (m_PlayerCharacter != null)
		{
			var ZoomModification = Input.GetAxis("Mouse ScrollWheel");
			if (ZoomModification != 0.0f)
			{
				// The scroll wheel has priority. The vertical axis zooms only on frames with no
				// wheel input.
				PlayerCamera.Zoom -= ZoomModification * Time.deltaTime * ScrollWheelSensitivity;
			}
			else
			{
				ZoomModification = Input.GetAxis("Vertical");
                PlayerCamera.Zoom -= ZoomModification * Time.deltaTime;
			}

            if (!PlayerCharacterIsCurrentlyBusy)
			{
				var MoveX = Input.GetAxis("Horizontal");
				m_PlayerCharacter.MotionThrottle = MoveX;
			}

			if (Input.GetButtonDown("Action #1"))
			{
				// Each case marks the player busy and clears the pending action before starting,
				// so a second press does nothing until a new prompt appears.
				switch (m_PendingAction.Type)
				{
					case PendingActionType.OpenDoorWithSuccess:
						{
							PlayerCharacterIsCurrentlyBusy = true;
							var Context = m_PendingAction.GetContext<OpenDoorContext>();
							m_PendingAction = PendingAction.None;
							// The target room is revealed over the same time the doors take, and
							// both doors get the source door's duration so they open together.
							Context.TargetRoom.Discover(Context.SourceDoor.OpeningDuration);
							Context.TargetDoor.OpeningDuration = Context.SourceDoor.OpeningDuration;
							Context.SourceDoor.Open();
							Context.TargetDoor.Open();
							ActionPanel.DisplayMessage(Context.SourceDoor.OpeningDuration, SettingsForActionPanel.ExecutingActionColor, "I am trying to open this door...");
							m_DelayedTaskManager.Start(Context.SourceDoor.OpeningDuration, () =>
							{
								ActionPanel.DisplayMessage(0.8f, SettingsForActionPanel.SuccessfulActionColor, "It's done !");
								m_DelayedTaskManager.Start(0.8f, () =>
								{
									PlayerCharacterIsCurrentlyBusy = false;
									// For a vertical door, the enter handler is run again with the
									// stored sensor pair. The door is now open, so the ladder
									// prompt appears without the player leaving and re-entering
									// the sensor.
									if ((Context.SourceDoor.Direction == App.ConnectionDirection.Top) || (Context.SourceDoor.Direction == App.ConnectionDirection.Bottom))
									{
										SensorDetector_OnAnyEnter(Context.Emitter, Context.Detector);
									}
									else
									{
										ActionPanel.Hide();
									}
								});
							});
						}
						break;

					case PendingActionType.OpenDoorWithFailure:
						{
							PlayerCharacterIsCurrentlyBusy = true;
							var Context = m_PendingAction.GetContext<OpenDoorContext>();
							m_PendingAction = PendingAction.None;
							ActionPanel.DisplayMessage(Context.SourceDoor.OpeningDuration, SettingsForActionPanel.ExecutingActionColor, "I am trying to open this door...");
							m_DelayedTaskManager.Start(Context.SourceDoor.OpeningDuration, () =>
							{
								ActionPanel.DisplayMessage(1.5f, SettingsForActionPanel.FailedActionColor, "Sorry, but this door doesn't seem to be open !");
								m_DelayedTaskManager.Start(1.5f, () =>
								{
									ActionPanel.Hide();
									PlayerCharacterIsCurrentlyBusy = false;
								});
							});
						}
						break;

					case PendingActionType.UseLadderUpward:
						{
							PlayerCharacterIsCurrentlyBusy = true;
							var Context = m_PendingAction.GetContext<UseLadderContext>();
							m_PendingAction = PendingAction.None;
							ActionPanel.DisplayMessage(0.8f, SettingsForActionPanel.ExecutingActionColor, "I am using ladder to go upward...");
							// FollowPath calls the callback when the character reaches the end of
							// the ladder path; the success message then shows for 0.8 s.
							m_PlayerCharacter.FollowPath(Context.Path, () =>
							{
								ActionPanel.DisplayMessage(0.8f, SettingsForActionPanel.SuccessfulActionColor, "It's done !");
								m_DelayedTaskManager.Start(0.8f, () =>
								{
									ActionPanel.Hide();
									PlayerCharacterIsCurrentlyBusy = false;
								});
							});
						}
						break;

					case PendingActionType.UseLadderDownward:
						{
							PlayerCharacterIsCurrentlyBusy = true;
							var Context = m_PendingAction.GetContext<UseLadderContext>();
							m_PendingAction = PendingAction.None;
							ActionPanel.DisplayMessage(0.8f, SettingsForActionPanel.ExecutingActionColor, "I am using ladder to go downward...");
							m_PlayerCharacter.FollowPath(Context.Path, () =>
							{
								ActionPanel.DisplayMessage(0.8f, SettingsForActionPanel.SuccessfulActionColor, "It's done !");
								m_DelayedTaskManager.Start(0.8f, () =>
								{
									ActionPanel.Hide();
									PlayerCharacterIsCurrentlyBusy = false;
								});
							});
						}
						break;

					case PendingActionType.SwitchMachineOnOff:
						{
							PlayerCharacterIsCurrentlyBusy = true;
							var Context = m_PendingAction.GetContext<SwitchMachineContext>();
							m_PendingAction = PendingAction.None;
							if (Context.Machine.Data.CanBeActivatedOnlyOnce)
							{
								ActionPanel.DisplayMessage(2.2f, SettingsForActionPanel.ExecutingActionColor, "I am activating the {0}...", Context.Machine.Data.ShortName);
							}
							else
							{
								ActionPanel.DisplayMessage(2.2f, SettingsForActionPanel.ExecutingActionColor, "I am switching {0} the {1}...", Context.Machine.IsActivated ? "off" : "on", Context.Machine.Data.ShortName);
							}
							m_DelayedTaskManager.Start(2.2f, () =>
							{
								// The toggle happens only after the 2.2 s step. The mission state
								// is then checked after the further 0.8 s.
								Context.Machine.IsActivated = !Context.Machine.IsActivated;

								ActionPanel.DisplayMessage(0.8f, SettingsForActionPanel.SuccessfulActionColor, "It's done !");
								m_DelayedTaskManager.Start(0.8f, () =>
								{
									ActionPanel.Hide();
									PlayerCharacterIsCurrentlyBusy = false;

									// Activating the artifact during the search moves the mission
									// to exiting. Activating the exit while exiting ends it with
									// success.
									if (Context.Machine.IsActivated)
									{
										if (Context.Machine.Data.IsArtifact)
										{
											if (m_CurrentMissionState == MissionState.SearchingArtifact)
											{
												m_CurrentMissionState = MissionState.ExitingStation;
											}
										}
										else if (Context.Machine.Data.IsExit && (m_CurrentMissionState == MissionState.ExitingStation))
										{
											m_CurrentMissionState = MissionState.SuccessfulMission;
											ExecuteNextScene();
										}
									}
								});
							});
						}
						break;
				}
			}
		}

		// Resources change only while the grid exists. Increments are rebuilt from zero each
		// frame.
		if (RoomGrid.IsReady)
		{
			// Update Survival System
			var SurvivalSystemEnergy = SurvivalSystem[App.Resource.Energy];
			foreach (var Resource in App.AllResources) m_ResourceValueIncrements[Resource] = 0.0f;
			ExplorerTeam.UpdateIncrements(m_ResourceValueIncrements);
			foreach (var Room in RoomGrid.Rooms)
			{
				if (Room.IsActivated)
				{
					Room.UpdateIncrements(m_ResourceValueIncrements);
					if (Room.Machine.IsActivated)
					{
						Room.Machine.UpdateIncrements(m_ResourceValueIncrements);
					}
				}
			}
			foreach (var Entry in m_ResourceValueIncrements)
			{
				// An increment the survival system does not take is offered to the explorer team
				// instead.
				if (!SurvivalSystem.UpdateResource(Entry.Key, Entry.Value))
				{
					ExplorerTeam.UpdateResource(Entry.Key, Entry.Value);
				}
			}
			if ((SurvivalSystemEnergy > 0.0f) && (SurvivalSystem[App.Resource.Energy] == 0.0f))
			{
				// Energy is finished, need to be turned off
				foreach (var Room in RoomGrid.Rooms)
				{
					if (Room.IsActivated && Room.Machine.Data.NeedEnergyToBeActive)
					{
						Room.Machine.IsActivated = false;
					}
				}
			}
		}

		ActionPanel.Update();
	}

	/// <summary>
	/// Runs only while the player is moving or following a path. It keeps the camera on the
	/// player's room, extends or cuts the trail of visited rooms and moves explorers along it.
	/// </summary>
	private void	LateUpdate()
	{
		if (m_PlayerCharacter != null)
		{
			if ((m_PlayerCharacter.MotionThrottle != 0.0f) || m_PlayerCharacter.FollowingPath)
			{
				var CurrentRoom = RoomGrid.GetRoom(m_PlayerCharacter.transform.position);
				if (CurrentRoom != null)
				{
					PlayerCamera.StickTo(CurrentRoom.transform.position.x);
					var Index = m_ArianeString.IndexOf(CurrentRoom);
					// A new room is appended. A room already on the trail cuts everything after
					// it. Example: trail A, B, C, D and the player back in B gives A, B.
					if (Index == -1)
					{
						m_ArianeString.Add(CurrentRoom);
						// A new explorer is spawned once the trail is longer than the explorer
						// count plus 2; with no explorers, the third room visited spawns the
						// first. Existing explorers move only on a frame when a spawn succeeds.
						if (m_ArianeString.Count > (m_ExplorerCharacters.Count + 2) && GenerateNewExplorerCharacter())
						{
							// Each explorer whose room is on the trail moves one room forward,
							// unless another explorer holds that room. Lower indices go first, so
							// the leading explorer frees its room for the one behind it.
							for (int i=0; i<m_ExplorerCharacters.Count; ++i)
							{
								Index = m_ArianeString.IndexOf(m_ExplorerRooms[i]);
								if ((Index >= 0) && ((Index + 1) < m_ArianeString.Count) && !m_ExplorerRooms.Contains(m_ArianeString[Index + 1]))
								{
									var Y = m_ArianeString[Index + 1].transform.position.y - m_ArianeString[Index].transform.position.y;
									// Rooms less than one unit apart in height count as the same
									// level: the explorer walks straight across, then to a random
									// explorer target in the new room.
									if (Mathf.Abs(Y) < 1.0f)
									{
										m_ExplorerCharacters[i].FollowPath(new Vector3[] { m_ArianeString[Index].transform.position + Vector3.forward * ZaxisForPlayerCharacter, m_ArianeString[Index + 1].transform.position + Vector3.forward * ZaxisForPlayerCharacter, m_ArianeString[Index + 1].ExplorerTargets[Random.Range(0, m_ArianeString[Index + 1].ExplorerTargets.Length)].position });
										m_ExplorerRooms[i] = m_ArianeString[Index + 1];
									}
									else if (Y > 0.0f)
									{
										// Climbing needs a top door in the current room. Without
										// one, the explorer stays where it is.
										var Door = m_ArianeString[Index].GetComponentsInChildren<DoorController>().FirstOrDefault(AnyDoor => (AnyDoor.Direction == App.ConnectionDirection.Top));
										if (Door != null)
										{
											m_ExplorerCharacters[i].FollowPath(Door.PathUpward.Select(Node => Node.position).Concat(new Vector3[] { m_ArianeString[Index + 1].ExplorerTargets[Random.Range(0, m_ArianeString[Index + 1].ExplorerTargets.Length)].position }));
											m_ExplorerRooms[i] = m_ArianeString[Index + 1];
										}
									}
									else
									{
										var Door = m_ArianeString[Index].GetComponentsInChildren<DoorController>().FirstOrDefault(AnyDoor => (AnyDoor.Direction == App.ConnectionDirection.Bottom));
										if (Door != null)
										{
											m_ExplorerCharacters[i].FollowPath(Door.PathDownward.Select(Node => Node.position).Concat(new Vector3[] { m_ArianeString[Index + 1].ExplorerTargets[Random.Range(0, m_ArianeString[Index + 1].ExplorerTargets.Length)].position }));
											m_ExplorerRooms[i] = m_ArianeString[Index + 1];
										}
									}
								}
							}
						}
					}
					else
					{
						m_ArianeString.RemoveRange(Index + 1, m_ArianeString.Count - Index - 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the trail in the scene view as spheres one unit above each room, linked in visiting
	/// order. The null check covers editor drawing before Awake has created the list.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (m_ArianeString != null)
		{
			var Offset = Vector3.up + Vector3.forward * ZaxisForPlayerCharacter;
			Gizmos.color = Color.white;
			for (int i = 0; i < m_ArianeString.Count; ++i)
			{
				Gizmos.DrawWireSphere(m_ArianeString[i].transform.position + Offset, 0.5f);
				if (i > 0) Gizmos.DrawLine(m_ArianeString[i - 1].transform.position + Offset, m_ArianeString[i].transform.position + Offset);
			}
		}		
	}

	#endregion
}
