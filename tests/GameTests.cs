/*
 * Plays the game's scene under test. Each test writes key=value lines to a fresh temp prefs file
 * and builds the scene from it. It then advances simulated time with Example.Wait and sends text
 * commands such as drag, restart, revive and rate through Example.Command. Checks cover the
 * GameManager and BallController singletons, UI texts, saved prefs and console output. Helpers set
 * floor angles and the ball's position directly, bypassing input, so a case can land the ball on a
 * chosen slot of a chosen floor. Parallel runs are off for the whole assembly because every test
 * reaches the same static instances and redirects the process-wide console writer.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs of shared/DESIGN.md and the rules they rest on, played on the start's scene.</summary>
public class GameTests
{
    /// <summary>
    /// Expression-bodied, so each use re-reads the static instance and so follows a scene rebuilt
    /// by restart or Example.Build.
    /// </summary>
    static GameManager gm => GameManager.instance;
    static BallController ball => BallController.instance;
    /// <summary>
    /// Collects all console output; the checks for ads, analytics, the store link and quitting
    /// search this text.
    /// </summary>
    readonly StringWriter printed = new StringWriter();
    string prefs;

    /// <summary>A fresh scene on a fresh prefs file holding the given saved values.</summary>
    void Load(params string[] saved)
    {
        // A new temp file per test keeps one test's saved best, level or launch count out of the
        // next.
        prefs = Path.GetTempFileName();
        File.WriteAllLines(prefs, saved);
        // Redirected before the build so output written while the scene starts is captured too.
        System.Console.SetOut(printed);
        Example.Build(prefs);
    }

    /// <summary>Turns a floor of the tower so that the given slot lies under the ball.</summary>
    static void Turn(int floor, int slot) =>
        gm.objects[floor].transform.localEulerAngles = new Vector3(0, gm.ballRotater.transform.localEulerAngles.y - 30 * slot, 0);

    /// <summary>Drops the ball from just above a floor, the floors above it passed.</summary>
    static void Over(int floor, int slot)
    {
        // Slots are 30 degrees apart: the floor's y angle is the rig's y angle less 30 per slot,
        // so with the rig at 30 after "drag 100", slot 1 sets the floor to 0.
        Turn(floor, slot);
        // Floors above the chosen one are hidden so the ball falls straight onto it; the chosen
        // floor stays active because i >= floor, and the last two objects are left as they are.
        for (int i = 0; i < gm.objects.Count - 2; i++)
            gm.objects[i].SetActive(i >= floor);
        // One unit above the floor's world height.
        Place(gm.objects[floor].transform.position.y + 1);
    }

    static void Place(float height)
    {
        gm.ball.transform.localPosition = new Vector3(0, height, -3);
        // Zeroing the velocity makes every drop start from rest, so fall times here do not depend
        // on earlier motion.
        gm.ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    /// <summary>Floor 20 on is drawn from prefabs with a death piece at slot 1.</summary>
    static void Die(int floor = 19)
    {
        Over(floor, 1);
        // One second covers the one-unit fall onto the death piece and the handling of the death.
        Example.Wait(1);
    }

    /// <summary>Runs until the ball bounces, and one frame more for its push up.</summary>
    static void Bounce()
    {
        int bounces = ball.audioSource.played.Count;
        while (ball.audioSource.played.Count == bounces)
            Example.Wait(0.02f);
        Example.Wait(0.02f);
    }

    /// <summary>
    /// The countdown number shown on the revive button.
    /// </summary>
    static string Count() => gm.reviveButton.GetComponent<ReviveButtonScript>().text.GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void LevelStartReadsTheSavedBestAndLevel()
    {
        // levelv2 holds the level, so level 8 shows 8 now and 9 next. The tower has 76 objects,
        // with the last at -240. Floor 7 is shown and floor 8 is not yet.
        Load("best=7", "levelv2=8");
        Assert.Equal(("Best: 7", "8", "9"), (gm.bestText.text, gm.currentLevel.text, gm.nextLevel.text));
        Assert.Equal(182f, gm.ballMat.color.r * 255, 3);
        Assert.Equal(76, gm.objects.Count);
        Assert.Equal(-236.8f, gm.objects[73].transform.position.y, 3);
        Assert.Equal(-240f, gm.objects[75].transform.position.y);
        Assert.True(gm.objects[7].activeSelf && !gm.objects[8].activeSelf && gm.tutorial.activeSelf);
    }

    [Fact]
    public void DragTurnsTheRigAndHidesTheTutorial()
    {
        Load();
        // A 100-unit drag turns the rig 30 degrees, one slot.
        Example.Command("drag 100");
        Assert.Equal(30f, gm.ballRotater.transform.localEulerAngles.y, 3);
        Assert.False(gm.tutorial.activeSelf);
    }

    [Fact]
    public void BallBouncesOnASafePieceAndEndsItsStreak()
    {
        Load();
        // A streak of 2 set before landing must be back to 0 after the bounce on a safe piece.
        ball.stackCount = 2;
        Example.Wait(0.7f);
        Assert.True(ball.jumpAnim.isPlaying);
        Assert.Equal(ball.bounceSound, Assert.Single(ball.audioSource.played));
        Assert.True(gm.ball.GetComponent<Rigidbody>().velocity.y > 5);
        Assert.Equal(0, ball.stackCount);
    }

    [Fact]
    public void PassingAFloorScoresAndShowsTheNextOne()
    {
        Load();
        Example.Command("drag 550");
        Turn(0, 0);
        Example.Wait(1.2f);
        Assert.Equal("1", gm.scoreText.text);
        // The bar grows 3/80 per floor passed; the cap test shows 80 such steps reaching 3, where
        // it stops.
        Assert.Equal(3f / 80, gm.progress.transform.localScale.y, 4);
        Assert.True(!gm.objects[74].activeSelf && gm.objects[8].activeSelf);
        Assert.Contains(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.text == "+1");
        // The "+1" popup is gone within one more second.
        Example.Wait(1);
        Assert.DoesNotContain(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.text == "+1");
    }

    [Fact]
    public void ScoreGrowsWithLevelAndStreakAndTheBarStopsAtItsCap()
    {
        Load("levelv2=3");
        // At level 3 this adds 9, which matches 3 × (2 + 1): the argument raises the points per
        // floor.
        gm.increaseScore(2);
        Assert.Equal("9", gm.scoreText.text);
        // 81 calls in all would pass 3 at 3/80 each, so the check shows the scale is capped.
        for (int i = 0; i < 80; i++)
            gm.increaseScore(0);
        Assert.Equal(3f, gm.progress.transform.localScale.y);
    }

    [Fact]
    public void AStreakOfThreeSmashesTheNextFloorDeathPiecesIncluded()
    {
        Load("levelv2=7");
        foreach (var floor in new[] { 74, 0, 1, 2, 3 })
            Turn(floor, 5);
        // Floor 4 is left with its slot-1 piece under the ball, the piece that is checked for the
        // ball's colour once smashed.
        Turn(4, 1);
        Turn(5, 0);
        Example.Wait(2.2f);
        Assert.Equal("105", gm.scoreText.text);
        Assert.True(ball.active && !gm.endpanel.activeSelf);
        var smashed = gm.objects[4].transform;
        Assert.Equal(gm.ballMat.color, smashed.GetChild(1).GetComponent<MeshRenderer>().material.color);
        Example.Wait(2.5f);
        Assert.False(gm.objects[4].activeSelf);
        // Once the smash finishes, the floor is flat on y and inactive, and 7 more points have
        // been added.
        Assert.Equal(0f, smashed.localScale.y);
        Assert.Equal("112", gm.scoreText.text);
    }

    [Fact]
    public void ADeathPieceEndsTheRunSavingABeatenBestOnly()
    {
        Load("best=3");
        // Four passes at level 1 give 4, beating the saved best of 3.
        for (int i = 0; i < 4; i++)
            gm.increaseScore(0);
        Die();
        Assert.False(ball.active);
        Assert.True(gm.endpanel.activeSelf && gm.reviveButton.activeSelf && gm.bestText.gameObject.activeSelf);
        Assert.Equal(4, PlayerPrefs.GetInt("best"));
        Example.Command("restart");
        // With no ad ready, the second death shows the end panel without the revive button, and
        // the lower score leaves the best at 4.
        Advertisement.ready = false;
        Die();
        Assert.Equal(4, PlayerPrefs.GetInt("best"));
        Assert.True(gm.endpanel.activeSelf && !gm.reviveButton.activeSelf);
    }

    [Fact]
    public void LevelEndRaisesTheLevelAndKeepsTheScore()
    {
        Load();
        gm.increaseScore(0);
        var old = gm.objects[0];
        // -238 lies just above the object at -240 at the tower's foot, so the ball falls into the
        // level end.
        Place(-238);
        Example.Wait(0.8f);
        Assert.Contains("ad shown: video", printed.ToString());
        Assert.Contains("analytics: Complete / Level / 1", printed.ToString());
        Assert.Equal(("2", "3", "1", "Best: 1"), (gm.currentLevel.text, gm.nextLevel.text, gm.scoreText.text, gm.bestText.text));
        Assert.True(old == null && gm.objects.Count == 76 && gm.ball.transform.position.y > 0);
        Assert.Equal(4f, Camera.main.transform.position.y);
        // Rebuilding from the same prefs file shows that the level and the best were saved, not
        // only displayed.
        Example.Build(prefs);
        Assert.Equal(("2", "Best: 1"), (gm.currentLevel.text, gm.bestText.text));
    }

    [Fact]
    public void RestartBuildsANewTowerFromScoreZero()
    {
        Load();
        gm.increaseScore(0);
        Die();
        var old = gm.objects[0];
        Example.Command("restart");
        Assert.Contains("ad shown: video", printed.ToString());
        // old == null checks that restart destroyed the previous tower.
        Assert.True(gm.tutorial.activeSelf && !gm.endpanel.activeSelf && ball.active && old == null);
        Assert.Equal("0", gm.scoreText.text);
        Assert.Equal(2f, gm.ball.transform.position.y, 1);
    }

    [Fact]
    public void ReviveSetsAFloorAboveOncePerLevel()
    {
        Load();
        Die();
        Example.Command("revive");
        Assert.Contains("ad shown: rewardedVideo", printed.ToString());
        // The revive floor is the newest object, 3 units above floor 19 where the ball died, with
        // the ball set half a unit over it and its last child tagged justTrigger.
        var floor = gm.objects[^1].transform;
        Assert.Equal("justTrigger", floor.GetChild(floor.childCount - 1).gameObject.tag);
        Assert.Equal(gm.objects[19].transform.position.y + 3, floor.position.y, 3);
        Assert.Equal(floor.position.y + 0.5f, gm.ball.transform.position.y, 1);
        Assert.True(ball.active && !gm.endpanel.activeSelf);
        Example.Wait(1);
        // A second death on the same level, on floor 20's death piece, offers no revive, and the
        // command reports that.
        Die(20);
        Assert.True(gm.endpanel.activeSelf && !gm.reviveButton.activeSelf);
        Assert.Equal("no revive button shown", Example.Command("revive"));
    }

    [Fact]
    public void ReviveButtonCountsDownThenHides()
    {
        Load();
        Die();
        // Shown at 5, it reads 4 half a second later and 0 after 4.5 seconds; the button itself
        // stays until 1.5 seconds after that.
        Assert.Equal("5", Count());
        Example.Wait(0.5f);
        Assert.Equal("4", Count());
        Example.Wait(4);
        Assert.Equal("0", Count());
        Assert.True(gm.reviveButton.activeSelf);
        Example.Wait(1.5f);
        Assert.False(gm.reviveButton.activeSelf);
    }

    [Fact]
    public void CameraFollowsTheBallDownNeverUp()
    {
        Load();
        Example.Command("drag 550");
        Turn(0, 0);
        Example.Wait(1.1f);
        // After the first pass the camera sits at local height 0.8 and does not rise while the
        // ball bounces back up.
        float low = Camera.main.transform.localPosition.y;
        Assert.Equal(0.8f, low, 2);
        Example.Wait(0.5f);
        Assert.Equal(low, Camera.main.transform.localPosition.y);
    }

    [Fact]
    public void MovingPartsSwingBackAndForthForEver()
    {
        Load();
        var one = Object.Instantiate(gm.floors[4]).GetComponent<MovingObject>().movingParts[0].transform;
        var two = Object.Instantiate(gm.floors[5]).GetComponent<MovingObject>().movingParts[0].transform;
        float start1 = one.localEulerAngles.y, start2 = two.localEulerAngles.y;
        // The revive offer comes up and counts down meanwhile.
        Die();
        foreach (var turn in new[] { 0, 1, 0, 1, 0, 1, 0 })
        {
            Example.Wait(1);
            // Part one swings 30 degrees down and back each second, part two 40 degrees up and
            // back, still going after seven seconds.
            Assert.Equal(start1 - 30 * turn, one.localEulerAngles.y, 2);
            Assert.Equal(start2 + 40 * turn, two.localEulerAngles.y, 2);
        }
    }

    [Fact]
    public void BouncesLeaveMarksInTurnThatFadeAndOutliveTheTower()
    {
        Load();
        Bounce();
        // Marks are taken in turn from a pool on the ball: the first bounce parents mark 0 to the
        // safe piece it hit and colours it like the ball.
        var mark = ball.splashyAnims[0];
        var piece = mark.transform.parent;
        Assert.Equal("safeFloor", piece.tag);
        Assert.Equal(gm.ballMat.color, mark.GetComponent<MeshRenderer>().material.color);
        Assert.True(ball.splashyParticles[0].isPlaying);
        Assert.Equal(1, Example.Marks());
        Example.Wait(2.6f);
        // By 2.6 s the first mark has been detached and the next mark sits on the same piece.
        Assert.Null(mark.transform.parent);
        Assert.Equal(piece, ball.splashyAnims[1].transform.parent);
        Example.Wait(1.1f);
        // A detached mark fades to alpha 0.
        Assert.Equal(0f, mark.GetComponent<MeshRenderer>().material.color.a);
        Die();
        Example.Command("restart");
        // Detached marks are no longer children of the tower, so they outlive the restart that
        // destroys it.
        Assert.True(ball.splashyAnims[1] && ball.splashyAnims[2].transform.parent == null);
    }

    [Fact]
    public void CollisionsWithinHalfASecondAreIgnoredButNeverTheLevelEnd()
    {
        Load();
        Bounce();
        // 0.4 s after a bounce, inside the half-second window, the level end still counts.
        Place(-239);
        Example.Wait(0.4f);
        Assert.Equal("2", gm.currentLevel.text);
        Bounce();
        // A death piece hit within the window after a bounce is ignored, so the ball stays active.
        Over(19, 1);
        Example.Wait(0.5f);
        Assert.True(ball.active);
    }

    [Fact]
    public void AScoreTriggerPassedAfterDeathDoesNotScore()
    {
        Load();
        Die();
        // Falling past floor 19 after death neither scores nor hides that floor.
        Place(gm.objects[19].transform.position.y - 1.6f);
        Example.Wait(0.1f);
        Assert.Equal("0", gm.scoreText.text);
        Assert.True(gm.objects[19].activeSelf);
    }

    /// <summary>Dies once in this launch, or first starts the next launch; tells whether the rate prompt came up.</summary>
    bool PromptAtDeath(bool nextLaunch)
    {
        // Building again from the same prefs file stands for the next launch.
        if (nextLaunch)
            Example.Build(prefs);
        Die();
        return RateUs.instance.RateUsPanel.activeSelf;
    }

    [Fact]
    public void RatePromptShowsPastTwoLaunchesAndYesOpensTheStore()
    {
        Load("gameOpenCount=2");
        // With two launches saved, the first death of this launch brings up the prompt and its
        // Android popup.
        Assert.True(PromptAtDeath(false) && RateUs.instance.androidPopUp.activeSelf);
        Example.Command("rate yes");
        // "rate yes" prints a store link and closes the panel, and no later launch prompts again.
        Assert.Contains("open https://", printed.ToString());
        Assert.False(RateUs.instance.RateUsPanel.activeSelf);
        Assert.False(PromptAtDeath(true));
    }

    [Fact]
    public void RatePromptOnlyAtTheFirstDeathOfALaunchAndAgainAfterNoNotAfterLater()
    {
        Load("gameOpenCount=1");
        // With one launch saved, there is no prompt now but one at the next launch's first death.
        // After "no", a restart in the same launch gives none and the next launch prompts again.
        // After "later", the next launch does not.
        Assert.False(PromptAtDeath(false));
        Assert.True(PromptAtDeath(true));
        Example.Command("rate no");
        Example.Command("restart");
        Assert.False(PromptAtDeath(false));
        Assert.True(PromptAtDeath(true));
        Example.Command("rate later");
        Assert.False(PromptAtDeath(true));
    }

    [Fact]
    public void IdentityCheckDestroysTheScriptsAndQuits()
    {
        Load();
        // The check is added at run time and pointed at the GameManager's object; with this
        // identifier, within 0.1 s the engine quits and the GameManager is destroyed.
        var check = new GameObject("security").AddComponent<SecurityManager>();
        check.scriptsGameObject = gm.gameObject;
        check.appIdentifier = "com.example.game";
        Example.Wait(0.1f);
        Assert.True(Engine.quit && gm == null);
        Assert.Contains("quit", printed.ToString());
    }
}
