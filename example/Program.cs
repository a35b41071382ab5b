/*
 * Reads the difficulty ratio and seed from the arguments and builds a Session that writes to the
 * console. It then reads one command per line and turns it into a held axis, a one-frame scroll, a
 * button press or plain waiting. After each known command it prints the status line, until input
 * ends, quit is typed or the scene changes.
 */
using System;
using System.Globalization;

/// <summary>
/// Starts the station scene and reads typed commands: left S, right S, up S, down S, scroll V,
/// action, wait S, quit. Arguments: the difficulty ratio (0.5) and a random seed.
/// </summary>
public static class Program
{
    public static void Main(string[] Arguments)
    {
        float DifficultyRatio = (Arguments.Length > 0) ? float.Parse(Arguments[0], CultureInfo.InvariantCulture) : 0.5f;
        int Seed = (Arguments.Length > 1) ? int.Parse(Arguments[1], CultureInfo.InvariantCulture) : Environment.TickCount;
        var Session = new Session(DifficultyRatio, Seed, Console.Out);
        Console.WriteLine("Seed {0}. Commands: left S, right S, up S, down S, scroll V, action, wait S, quit", Seed);
        string Line;
        while (!Session.HasEnded && ((Line = Console.ReadLine()) != null))
        {
            string[] Words = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float Value = 0.0f;
            // Skips blank lines and lines whose second word is not a float. A missing value stays
            // 0, so a bare "left" holds for 0 s, and Run rounds that up to one frame.
            if ((Words.Length == 0) || ((Words.Length > 1) && !float.TryParse(Words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out Value))) continue;
            switch (Words[0])
            {
                case "left": Session.Hold("Horizontal", -1.0f, Value); break;
                case "right": Session.Hold("Horizontal", +1.0f, Value); break;
                case "up": Session.Hold("Vertical", +1.0f, Value); break;
                case "down": Session.Hold("Vertical", -1.0f, Value); break;
                case "scroll": Session.Nudge("Mouse ScrollWheel", Value); break;
                case "action": Session.Press("Action #1"); break;
                case "wait": Session.Run(Value); break;
                case "quit": return;
                // The continue skips the status line for an unrecognised word.
                default: Console.WriteLine("Unknown command: {0}", Words[0]); continue;
            }
            // Once the scene has changed, Run has already printed the loaded scene's name, so no
            // status is printed.
            if (!Session.HasEnded) Console.WriteLine(Session.Status());
        }
    }
}
