// The start: does the engine's part and no more. It builds the game's scene on the engine stand-in
// (stubs/), loads it, runs frames on commands typed one a line and prints the screen as a line of text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the scene from the console: Main reads commands, Command turns each one into mouse input
/// and frames, and Status reads the result back off the scene objects.
/// </summary>
public static class Example
{
    public static void Main()
    {
        // Prefs live in a fixed folder under the user's application-data directory, so scores
        // carry over from one run of the program to the next. CreateDirectory does nothing when
        // the folder already exists.
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ball-tower");
        Directory.CreateDirectory(dir);
        Build(Path.Combine(dir, "prefs"));
        Console.WriteLine(Status());
        string line;
        // The loop ends at end of input (ReadLine gives null), on a line that trims to quit, or
        // once the game has called Application.Quit, which sets Engine.quit. The status line
        // prints once before the first command and again after each one.
        while (!Engine.quit && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // An empty reply means the command had nothing to report, so no blank line is printed.
            var said = Command(line);
            if (said != "")
                Console.WriteLine(said);
            Console.WriteLine(Status());
        }
    }

    /// <summary>Builds the scene with the values a scene would hold, and loads it.</summary>
    public static void Build(string prefsFile)
    {
        // This must come first: it empties the object lists, resets time, input and ad readiness,
        // and opens the prefs. Every GameObject made after it registers itself as a root.
        Engine.Clear(prefsFile);
        var rig = new GameObject("rig");
        var ball = Child("ball", rig.transform);
        // Local (0, 2, -3) puts the ball two units over the centre of slot 0's box, whose collider
        // sits at local (0, -0.5, -3) with no turn.
        ball.transform.localPosition = new Vector3(0, 2, -3);
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        var ballController = ball.AddComponent<BallController>();
        ballController.jumpAnim = ball.AddComponent<Animation>();
        ballController.audioSource = ball.AddComponent<AudioSource>();
        ballController.bounceSound = new AudioClip();
        ballController.splashyAnims = new List<SplashyAnim>();
        ballController.splashyParticles = new List<ParticleSystem>();
        // Four marks, each with its own particle object. They are roots, not children of the ball,
        // so they do not move with it.
        for (int i = 0; i < 4; i++)
        {
            var mark = new GameObject("splash mark");
            mark.AddComponent<MeshRenderer>().sharedMaterial = new Material();
            ballController.splashyAnims.Add(mark.AddComponent<SplashyAnim>());
            ballController.splashyParticles.Add(new GameObject("splash particles").AddComponent<ParticleSystem>());
        }
        var camera = Child("camera", rig.transform);
        // Camera.main finds the camera by this tag.
        camera.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0f, 4f, -10f);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>().player = ball;

        var scripts = new GameObject("scripts");
        scripts.AddComponent<AdManager>();
        var gm = scripts.AddComponent<GameManager>();
        gm.ball = ball;
        gm.ballRotater = rig;
        gm.pipe = new GameObject("pipe");
        gm.safeMat = new Material();
        gm.deathMat = new Material();
        gm.pipeMat = new Material();
        gm.bgMat = new Material();
        gm.tailMat = new Material();
        // Prefabs 0 to 3 have no death pieces, later ones more; some swing a piece one way or the other.
        gm.floors = Enumerable.Range(0, 20).Select(i => Floor(i < 4 ? 0 : 1 + (i - 4) / 4, i < 4 ? 0 : i % 3, gm)).ToList();
        // The revive floor is a plain ring with no death piece and no mover.
        gm.revivePrefab = Floor(0, 0, gm);
        gm.levelEndObj = Prefab("level end");
        Piece(gm.levelEndObj.transform, "end", gm.safeMat, new Vector3(0, -2, 0), new Vector3(10, 4, 10));
        gm.objects = new List<GameObject>();

        gm.gamepanel = Ui("game panel", null);
        gm.scoreText = Label("score", gm.gamepanel);
        gm.bestText = Label("best", gm.gamepanel);
        gm.currentLevel = Label("current level", gm.gamepanel);
        gm.nextLevel = Label("next level", gm.gamepanel);
        gm.progress = Ui("progress", gm.gamepanel);
        gm.tutorial = Ui("tutorial", gm.gamepanel);
        // Kept inactive as a template; Instantiate gives active copies of it.
        gm.scorePref = Label("score label", null).gameObject;
        gm.scorePref.SetActive(false);
        gm.endpanel = Ui("game over", null);
        gm.endpanel.SetActive(false);
        gm.reviveButton = Ui("revive button", gm.endpanel);
        gm.reviveButton.SetActive(false);
        // The revive count label is a child of the button, so it shows only while both the button
        // and the game-over panel are active.
        gm.reviveButton.AddComponent<ReviveButtonScript>().text = Label("revive count", gm.reviveButton).gameObject;

        var rate = scripts.AddComponent<RateUs>();
        rate.RateUsPanel = Ui("rate panel", null);
        rate.RateUsPanel.SetActive(false);
        rate.androidPopUp = Ui("android pop-up", rate.RateUsPanel);
        rate.iosPopUp = Ui("ios pop-up", rate.RateUsPanel);
        // Each call makes a child UI object under the pop-up and gives it a Text.
        Text Say(GameObject popUp, string name) => Ui(name, popUp).AddComponent<Text>();
        (rate.androidTitle, rate.androidBody, rate.androidYes, rate.androidNo, rate.androidLater) =
            (Say(rate.androidPopUp, "title"), Say(rate.androidPopUp, "body"), Say(rate.androidPopUp, "yes"), Say(rate.androidPopUp, "no"), Say(rate.androidPopUp, "later"));
        (rate.iosTitle, rate.iosBody, rate.iosYes, rate.iosNo, rate.iosLater) =
            (Say(rate.iosPopUp, "title"), Say(rate.iosPopUp, "body"), Say(rate.iosPopUp, "yes"), Say(rate.iosPopUp, "no"), Say(rate.iosPopUp, "later"));
        // The pop-ups are hidden only after their texts are made. Each text stays active itself,
        // so it shows once its pop-up and the panel are switched on.
        rate.androidPopUp.SetActive(false);
        rate.iosPopUp.SetActive(false);
        // Load runs last so that every field is set before any Awake, OnEnable or Start. Objects
        // switched off above get no Awake now; they wake when they are first shown.
        Engine.Load();
    }

    /// <summary>A ring of twelve slots round the pipe with a gap at slots 5 and 6; the ball starts
    /// over slot 0. The last child is the score trigger under the ring.</summary>
    static GameObject Floor(int deaths, int moving, GameManager gm)
    {
        var floor = Prefab("floor");
        var pieces = new List<GameObject>();
        for (int slot = 0; slot < 12; slot++)
        {
            // Skipping these leaves ten pieces and an opening where the 150- and 180-degree pieces
            // would be.
            if (slot == 5 || slot == 6)
                continue;
            // Only odd slots can be deadly, and slot / 2 must be below deaths. With deaths 1 only
            // slot 1 is deadly, with 2 or 3 slots 1 and 3 (slot 7 needs 4), and with 4 slots 1, 3
            // and 7.
            bool death = slot % 2 == 1 && slot / 2 < deaths;
            var piece = Piece(floor.transform, death ? "death" : "safeFloor", death ? gm.deathMat : gm.safeMat, new Vector3(0, -0.5f, -3), new Vector3(1.6f, 1, 2));
            // The box centre is local, so turning the piece by slot * 30 degrees carries the box
            // round the vertical axis through the floor's origin.
            piece.transform.localEulerAngles = new Vector3(0, slot * 30, 0);
            pieces.Add(piece);
        }
        if (moving > 0)
        {
            var mover = floor.AddComponent<MovingObject>();
            mover.type = moving;
            // Index 3 is slot 3, because the skipped slots come after it. That slot is a death
            // piece once deaths reaches 2.
            mover.movingParts = new List<GameObject> { pieces[3] };
        }
        // A thin 7 by 7 trigger 1.6 units under the floor's origin. Physics does not hold the ball
        // on it, so a ball dropping through the opening enters it. Under ignores triggers.
        Piece(floor.transform, "scoreTrigger", gm.safeMat, new Vector3(0, -1.6f, 0), new Vector3(7, 0.2f, 7)).GetComponent<BoxCollider>().isTrigger = true;
        return floor;
    }

    /// <summary>A prefab takes no part in the scene; its copies do.</summary>
    static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        // Inactive objects are left out of Live, so the prefab gets no messages and no physics,
        // and FindObjectsOfType does not find it.
        prefab.SetActive(false);
        return prefab;
    }

    static GameObject Piece(Transform parent, string tag, Material material, Vector3 center, Vector3 size)
    {
        var piece = Child(tag, parent);
        // The tag string doubles as the name; Under and the game read the tag.
        piece.tag = tag;
        piece.AddComponent<MeshRenderer>().sharedMaterial = material;
        var box = piece.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return piece;
    }

    static GameObject Child(string name, Transform parent)
    {
        var child = new GameObject(name);
        // The parent setter keeps the world position, and the new object sits at the world origin.
        // So callers that want a place relative to the parent set localPosition after this.
        child.transform.parent = parent;
        return child;
    }

    static GameObject Ui(string name, GameObject parent)
    {
        var ui = new GameObject(name);
        // The RectTransform takes the Transform's place as component 0 rather than being added
        // beside it.
        ui.AddComponent<RectTransform>();
        // The bool conversion treats a null or destroyed parent as none, which makes the object a
        // root.
        ui.transform.parent = parent ? parent.transform : null;
        return ui;
    }

    static TextMeshProUGUI Label(string name, GameObject parent) => Ui(name, parent).AddComponent<TextMeshProUGUI>();

    /// <summary>Runs one typed command; gives what it has to say, if anything.</summary>
    public static string Command(string line)
    {
        var gm = GameManager.instance;
        // Runs of spaces give no empty words, so "wait  2" still has two words. An empty line
        // gives no words, so FirstOrDefault gives null and it falls to default.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float px = 0;
        // The number counts only with exactly two words and an invariant-culture float. "wait 1.5"
        // works, while "wait 1,5" or a bare "wait" falls through to default.
        bool number = words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out px);
        switch (words.FirstOrDefault())
        {
            case "wait" when number:
                Wait(px);
                return "";
            case "drag" when number:
                // A drag takes three frames: press at x 0, then the pointer at x px with no button
                // change, then release there. Frame clears both flags after each frame but keeps
                // the position.
                Engine.Mouse(Vector3.zero, true, false);
                Engine.Frame();
                Engine.Mouse(new Vector3(px, 0, 0), false, false);
                Engine.Frame();
                Engine.Mouse(new Vector3(px, 0, 0), false, true);
                Engine.Frame();
                return "";
            case "restart":
                return Press(gm.endpanel, gm.clickedRestart, "restart button");
            case "revive":
                return Press(gm.reviveButton, gm.clickedRevive, "revive button");
            // IndexOf gives -1 for any other word, which the guard rejects. Then result maps
            // later, no and yes to -1, 0 and 1.
            case "rate" when words.Length == 2 && Array.IndexOf(new[] { "later", "no", "yes" }, words[1]) is int choice && choice >= 0:
                int result = choice - 1;
                return Press(RateUs.instance.RateUsPanel, () => RateUs.instance.OnRatePopUpClose(result), "rate prompt");
            default:
                return "unknown command: " + line.Trim();
        }
    }

    public static void Wait(float seconds)
    {
        // The frame count is seconds / 0.02, rounded half to even: 1 gives 50 frames, and 0.01
        // gives 0.5, so no frames at all. The loop stops early once the game quits.
        for (int i = 0; i < Math.Round(seconds / Time.deltaTime) && !Engine.quit; i++)
            Engine.Frame();
    }

    static string Press(GameObject button, Action click, string name)
    {
        // A button under an inactive parent also counts as not shown, and then the click is not
        // run.
        if (!button.activeInHierarchy)
            return "no " + name + " shown";
        click();
        // One frame lets the click's effects reach the scene before Status reads it.
        Engine.Frame();
        return "";
    }

    /// <summary>The screen as a line of text.</summary>
    public static string Status()
    {
        var gm = GameManager.instance;
        var ball = gm.ball.transform.position;
        var colour = gm.ball.GetComponent<MeshRenderer>().sharedMaterial.color;
        var shown = new List<string> { "score " + gm.scoreText.text };
        // The best score shows only while its label object is switched on.
        if (gm.bestText.gameObject.activeSelf)
            shown.Add(gm.bestText.text);
        shown.Add($"level {gm.currentLevel.text} next {gm.nextLevel.text}");
        // Progress is read off the bar's vertical scale, to two decimals.
        shown.Add($"progress {gm.progress.transform.localScale.y:0.00}");
        shown.Add($"ball at {ball.y:0.0} over {Under(ball)}");
        // Colour channels run from 0 to 1; they are scaled to 0 to 255 and rounded.
        shown.Add($"colour {colour.r * 255:0},{colour.g * 255:0},{colour.b * 255:0}");
        if (gm.tutorial.activeSelf)
            shown.Add("tutorial");
        if (gm.endpanel.activeSelf)
            shown.Add("game over");
        // This uses activeInHierarchy because the button sits under the game-over panel.
        if (gm.reviveButton.activeInHierarchy)
            shown.Add("revive " + gm.reviveButton.GetComponent<ReviveButtonScript>().text.GetComponent<TextMeshProUGUI>().text);
        if (RateUs.instance.RateUsPanel.activeSelf)
            shown.Add("rate prompt");
        shown.Add("splash marks " + Marks());
        return string.Join(" | ", shown);
    }

    /// <summary>The splash marks showing: grown and not yet faded.</summary>
    public static int Marks() => BallController.instance.splashyAnims.Count(m =>
        m.gameObject.activeInHierarchy && m.transform.localScale.x > 0 && m.GetComponent<MeshRenderer>().sharedMaterial.color.a > 0);

    /// <summary>What lies straight under the ball on the nearest floor below: safe, death, gap or end.</summary>
    public static string Under(Vector3 ball)
    {
        // Only solid boxes on live objects count. A box's top is the y of its closest point to a
        // spot far above the ball's x and z. Boxes whose top is not below the ball are dropped.
        var below = UnityEngine.Object.FindObjectsOfType<BoxCollider>().Where(b => !b.isTrigger)
            .Select(b => (box: b, top: b.ClosestPoint(new Vector3(ball.x, 1e4f, ball.z)).y)).Where(b => b.top < ball.y).ToList();
        if (below.Count == 0)
            return "nothing";
        // The highest top under the ball marks the nearest floor.
        float nearest = below.Max(b => b.top);
        // The nearest piece of that floor counts when the ball, half a unit round, would touch it.
        var hit = below.Where(b => b.top > nearest - 0.01f).Select(b => (b.box, away: Flat(b.box.ClosestPoint(ball) - ball))).OrderBy(b => b.away).First();
        // At half a unit or more the ball would miss the piece, which gives gap. Otherwise the
        // piece's tag is given, with safeFloor shown as safe, so the result can also be death or
        // end.
        return hit.away >= 0.5f ? "gap" : hit.box.tag == "safeFloor" ? "safe" : hit.box.tag;
    }

    /// <summary>
    /// This measures distance in the horizontal plane only; height is left out because the floor
    /// has already been chosen by its top.
    /// </summary>
    static float Flat(Vector3 v) => MathF.Sqrt(v.x * v.x + v.z * v.z);
}
