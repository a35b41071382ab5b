using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: loads the station scene, runs frames of 1/60 s with the input a player
/// gives, and writes what the screen shows.
/// </summary>
public class Session
{
    public const float FrameLength = 1.0f / 60.0f;

    public readonly Gameplay Gameplay;
    readonly TextWriter m_Output;
    string m_ShownMessage;

    public Session(float DifficultyRatio, int Seed, TextWriter Output)
    {
        m_Output = Output;
        PlayerPrefs.SetFloat("Global Difficulty Ratio", DifficultyRatio);
        Random.InitState(Seed);
        Gameplay = StationScene.Build();
    }

    public bool HasEnded { get { return SceneManager.LoadedSceneName != StationScene.Name; } }
    public AnyCharacterController Player { get { return Object.FindObjectsOfType<SensorEmitter>().Select(Emitter => Emitter.GetComponent<AnyCharacterController>()).FirstOrDefault(); } }

    /// <summary>
    /// Writes each new action-panel message as it appears, and the name of a scene once loaded.
    /// </summary>
    public void Run(float Seconds)
    {
        for (int Frame = System.Math.Max(1, (int)System.Math.Round(Seconds / FrameLength)); (Frame > 0) && !HasEnded; --Frame)
        {
            Engine.RunFrame(FrameLength);
            if (HasEnded)
            {
                m_Output.WriteLine("Scene loaded: {0}", SceneManager.LoadedSceneName);
                return;
            }
            var Panel = Gameplay.ActionPanel.MessageText;
            string Message = Panel.transform.parent.gameObject.activeSelf ? Panel.text : null;
            if ((Message != null) && (Message != m_ShownMessage)) m_Output.WriteLine("> {0}", Message);
            m_ShownMessage = Message;
        }
    }

    public void Hold(string Axis, float Value, float Seconds)
    {
        Input.SetAxis(Axis, Value);
        Run(Seconds);
        Input.SetAxis(Axis, 0.0f);
    }

    /// <summary>
    /// One frame with the axis at that value.
    /// </summary>
    public void Nudge(string Axis, float Value) { Hold(Axis, Value, FrameLength); }

    public void Press(string Button)
    {
        Input.PressButton(Button);
        Run(FrameLength);
    }

    /// <summary>
    /// The time, the player's room (index, cell, machine), the player's and the camera's
    /// positions, and the status bar.
    /// </summary>
    public string Status()
    {
        var Player = this.Player;
        var Room = (Player != null) ? Gameplay.RoomGrid.GetRoom(Player.transform.position) : null;
        string Place = (Room == null) ? "no room" : string.Format("room {0} cell ({1}, {2}) {3} {4}", Gameplay.RoomGrid.Rooms.IndexOf(Room), Mathf.FloorToInt(Room.transform.position.x / Gameplay.RoomGrid.CellSize.x + 0.5f), Mathf.FloorToInt(Room.transform.position.y / Gameplay.RoomGrid.CellSize.y + 0.5f), Room.Machine.Data.ShortName, Room.Machine.IsActivated ? "on" : "off");
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0:0.00}s] {1} | player {2} | camera {3} | {4}", Time.time, Place, (Player != null) ? Player.transform.position.ToString() : "-", Gameplay.PlayerCamera.transform.position, Gameplay.StatusBarText.text);
    }
}
