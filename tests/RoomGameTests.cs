/*
 * Tests of the room-cleanup game, each of which builds its own Session, types lines into it and
 * inspects the printed text. Run returns everything one session printed, so no state carries from
 * one test to another. Count counts literal occurrences, Values pulls out the text after "name="
 * on each line, and Alphas parses the fade's alpha values with invariant culture. Assertions
 * therefore rest on the order and number of printed sound, event and show lines.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;

/// <summary>
/// The room-cleanup game's jobs, run through the host's scene and typed lines.
/// </summary>
public class RoomGameTests
{
    static string Run(params string[] lines)
    {
        // A new writer and session on every call, so each test starts from a fresh scene.
        var output = new StringWriter();
        var session = new Session(output);
        foreach (var line in lines) session.Run(line);
        return output.ToString();
    }

    /// <summary>
    /// The part is escaped, so brackets and parentheses are matched literally.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    /// <summary>The values a line prints after "name=", in order.</summary>
    static string[] Values(string text, string name) =>
        Regex.Matches(text, name + "=\"?([^,\"\\n]*)").Select(m => m.Groups[1].Value.Trim()).ToArray();

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any locale.
    /// </summary>
    static float[] Alphas(string text) => Values(text, "alpha").Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

    // ---- one test per job ----

    [Fact]
    public void Timer_StartsWithTheCarpetCountsDownAndLosesOnceAtZero()
    {
        // 5:00 minus 60.5 s leaves 239.5 s, shown as 03:59. The next 250 s pass zero, and the
        // display stays at 00:00.
        var o = Run("wait 2", "show TimerText", "activate Carpet", "wait 60.5", "show TimerText", "wait 250", "show TimerText");
        Assert.Equal(new[] { "05:00", "03:59", "00:00" }, Values(o, "text"));
        Assert.Contains("Sound: music (Timer)", o);
        Assert.Contains("Sound stopped: Timer", o);
        // Lose fires once, even though time keeps running past zero.
        Assert.Equal(1, Count(o, "Event: TaskManager.onLose"));
    }

    [Fact]
    public void Tasks_EachSocketCompletesATaskAndTheLastLoadsVictory()
    {
        // After two sockets not all tasks are done. The third raises the all-done event once, and
        // a step later Victory is the last thing loaded.
        var o = Run("place Item1 Sock1", "place Item2 Sock2", "call TaskManager.AllTasksCompleted", "place Item3 Sock3", "step");
        Assert.Equal(3, Count(o, "Sound: success (Sock"));
        Assert.Contains("AllTasksCompleted -> false", o);
        Assert.Equal(1, Count(o, "Event: TaskManager.onAllTasksCompleted"));
        Assert.EndsWith("Scene loaded: Victory", o.Trim());
    }

    [Fact]
    public void ExitDoor_DeniesWhileDirtyThenWins()
    {
        // The door is pressed four times: three before the room is clean and one after the carpet
        // and all three items.
        var o = Run("hover ExitDoor", "unhover ExitDoor", "select ExitDoor", "wait 2", "select ExitDoor", "wait 2",
            "show FailMessage", "wait 1", "show FailMessage", "select ExitDoor", "activate Carpet",
            "place Item1 Sock1", "place Item2 Sock2", "place Item3 Sock3", "select ExitDoor", "show FailMessage", "step");
        // Carriage returns are removed so the newline match works whatever the line ending.
        Assert.Contains("Sound: hover (ExitDoor)\n[ExitDoorDebug] Hover Entered", o.Replace("\r", ""));
        Assert.Contains("[ExitDoorDebug] Hover Exited", o);
        Assert.Equal(3, Count(o, "Sound: denied (ExitDoor)"));
        Assert.Equal(4, Count(o, "Sound: press (ExitDoor)\n[ExitDoorDebug] SELECT ENTERED (pressed)!"));
        // The window restarts with each press: still up 4 s after the first, gone 2.5 s after the last.
        Assert.Equal(new[] { "active", "inactive", "inactive" }, Regex.Matches(o, "FailMessage: (\\w+)").Select(m => m.Groups[1].Value));
        // The win sound follows right after the timer stops.
        Assert.Contains("Sound stopped: Timer\nSound: win (ExitDoor)", o.Replace("\r", ""));
        Assert.EndsWith("Scene loaded: Victory", o.Trim());
    }

    [Fact]
    public void Door_TheHatOpensItAndThePlayerClosesIt()
    {
        // The Hat in its socket opens the door. The player entering the return trigger closes it
        // again.
        var o = Run("place Hat HatSocket", "step", "show Door", "show Blocker", "enter ReturnTrigger", "step", "show Door", "show Blocker");
        Assert.Contains("Sound: door_open (Door)", o);
        Assert.Contains("Sound: door_close (Door)", o);
        Assert.Equal(new[] { "true", "false" }, Values(o, "isOpen"));
        // After opening, the three printed components are disabled. After closing, all three are
        // enabled again.
        Assert.Equal(new[] { "disabled", "disabled", "disabled", "enabled", "enabled", "enabled" },
            Regex.Matches(o, "(?:MeshRenderer|BoxCollider): (\\w+)").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void Teleport_TheAnchorFadesInDashesLandsAndFadesOut()
    {
        // Releasing the carpet starts a teleport. Three steps in the camera is still at z 0 with
        // the fade up, and 0.3 s later it is at z 8, with the fade clear 0.2 s after that.
        var o = Run("deselect Carpet", "step 3", "show Fade", "show Camera", "wait 0.3", "show Camera", "wait 0.2", "show Fade");
        Assert.Equal(new[] { "(0, 1.6, 0)", "(0, 1.6, 8)" }, Regex.Matches(o, "Camera: active, position (.*)").Select(m => m.Groups[1].Value.Trim()));
        var alphas = Alphas(o);
        Assert.True(alphas[0] > 0f && alphas[1] == 0f);
    }

    [Fact]
    public void SceneFader_FadesThenLoadsTheSceneAfterTheDelay()
    {
        // The fade is up at 0.1 s. Nothing loads before the last wait, and the scene loads during
        // it.
        var o = Run("call SceneFader.LoadSceneWithFade Lobby", "wait 0.1", "show Fade", "wait 0.05");
        Assert.True(Alphas(o)[0] > 0f);
        // Only the output before the final wait is searched here.
        Assert.DoesNotContain("Scene loaded", o.Substring(0, o.IndexOf("> wait 0.05")));
        Assert.EndsWith("Scene loaded: Lobby", o.Trim());
    }

    [Fact]
    public void Settings_TogglesTheRaysTheTurnProvidersAndTheMasks()
    {
        // Both rays stay inactive after these calls, both interaction masks print 3, and turning
        // switches from snap to continuous.
        var o = Run("call Settings.SetDistanceGrab false", "call Settings.SetSnapTurning false", "call DistanceGrab.SetDistanceGrab true",
            "show LeftRay", "show RightRay", "show Turning");
        Assert.Equal(new[] { "inactive", "inactive" }, Regex.Matches(o, "Ray: (\\w+)").Select(m => m.Groups[1].Value));
        Assert.Equal(new[] { "3", "3" }, Values(o, "interactionLayers"));
        Assert.Contains("SnapTurnProvider: disabled", o);
        Assert.Contains("ContinuousTurnProvider: enabled", o);
    }

    [Fact]
    public void Notes_ShowPrintsTheText()
    {
        // Checks only the start of the notes text.
        Assert.Contains("notes=\"- Put the three items", Run("show Notes"));
    }

    // ---- rules the jobs rest on ----

    [Fact]
    public void TaskSocket_CompletesAndSoundsOnceOnly()
    {
        // A second item in a completed socket neither sounds nor adds a task.
        var o = Run("place Item1 Sock1", "place Item2 Sock1", "show TaskManager");
        Assert.Equal(1, Count(o, "Sound: success (Sock1)"));
        Assert.Equal(new[] { "1" }, Values(o, "completedTasks"));
    }

    [Fact]
    public void ReturnTrigger_OnlyThePlayerClosesTheDoorAndOnlyOnce()
    {
        // An item entering the trigger leaves the door open. The player closes it once, and after
        // reopening a second player entry leaves it open.
        var o = Run("call Door.OpenVanish", "enter ReturnTrigger Item1", "step", "show Door",
            "enter ReturnTrigger", "step", "call Door.OpenVanish", "enter ReturnTrigger", "step", "show Door");
        Assert.Equal(new[] { "true", "true" }, Values(o, "isOpen"));
        Assert.Equal(1, Count(o, "Sound: door_close"));
    }

    [Fact]
    public void Carpet_ClosesTheDoorAndStartsTheTimerOnce()
    {
        // A second carpet activation closes nothing and starts no second timer, so the door
        // reopened in between stays open.
        var o = Run("call Door.OpenVanish", "activate Carpet", "call Door.OpenVanish", "activate Carpet", "step", "show Door");
        Assert.Equal(1, Count(o, "Sound: door_close"));
        Assert.Equal(1, Count(o, "Sound: music (Timer)"));
        Assert.Equal(new[] { "true" }, Values(o, "isOpen"));
    }

    [Fact]
    public void Carpet_PlaysItsSoundFadesOutAndBack()
    {
        // The fade is up three steps after activation and clear 0.3 s later.
        var o = Run("activate Carpet", "step 3", "show Fade", "wait 0.3", "show Fade");
        Assert.Contains("Sound: teleport (Carpet)", o);
        var alphas = Alphas(o);
        Assert.True(alphas[0] > 0f && alphas[1] == 0f);
    }

    [Fact]
    public void Teleport_ATriggerDuringTheDashIsDropped()
    {
        // The anchor is moved to z 12 and the carpet released again mid-dash. The camera still
        // lands at z 8.
        var o = Run("deselect Carpet", "wait 0.15", "move CarpetAnchor 0 0 12", "deselect Carpet", "wait 1", "show Camera");
        Assert.Contains("Camera: active, position (0, 1.6, 8)", o);
    }

    [Fact]
    public void Teleport_WithoutSmoothDashFadesThenTeleportsPlainly()
    {
        // The rig jumps straight from z 0 to z 8 after the fade.
        var o = Run("set Carpet.smoothDash false", "deselect Carpet", "step 3", "show Fade", "show XROrigin", "wait 0.5", "show XROrigin");
        Assert.True(Alphas(o)[0] > 0f);
        Assert.Equal(new[] { "(0, 0, 0)", "(0, 0, 8)" }, Regex.Matches(o, "XROrigin: active, position (.*)").Select(m => m.Groups[1].Value.Trim()));
        // The base release handler ran, so the carpet's release also started the timer.
        Assert.Contains("Sound: music (Timer)", o);
    }

    [Fact]
    public void TeleportFadeFX_HoldsDarkThenClearsAndIgnoresSelectionsMeanwhile()
    {
        // The first select darkens fully (alpha 1). The second, during the effect, changes
        // nothing, and 0.7 s later the fade is clear.
        var o = Run("select Carpet", "wait 0.25", "show Fade", "select Carpet", "wait 0.7", "show Fade");
        Assert.Equal(new[] { 1f, 0f }, Alphas(o));
    }

    [Fact]
    public void TeleportMoveSound_NotForSmallStepsNorTwiceWithinTheCooldown()
    {
        // A jump plays it; a second jump the next frame and a later small step do not.
        var o = Run("wait 0.2", "move XROrigin 0 0 2", "step", "move XROrigin 0 0 4", "step", "wait 0.2", "move XROrigin 0 0 4.3", "step");
        Assert.Equal(1, Count(o, "Sound: teleport_whoosh (XROrigin)"));
    }
}
