/*
 * Runs the game session. It builds a randomized tower of floors for the current level, turns the
 * tower from horizontal drags, and keeps score, a progress bar and a saved best. It also handles
 * death, revive, restart and level completion. BallController calls increaseScore, playerDead and
 * levelUp, while the UI calls clickedRestart and clickedRevive. Every rebuild destroys all entries
 * in objects before initGame refills that list. Level and best score persist in PlayerPrefs, and
 * gameState gates input so that dragging works only while in game.
 */
using System.Collections.Generic;
using DG.Tweening;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public GameState gameState;
    

    //Prefabs and references
    public GameObject ball;
    /// <summary>
    /// The object that is rotated by horizontal drags.
    /// </summary>
    public GameObject ballRotater;
    public GameObject pipe;
    public GameObject levelEndObj;
    public GameObject firstObj;
    public GameObject revivePrefab;
    public GameObject gamepanel;
    public GameObject endpanel;
    public GameObject reviveButton;
    public GameObject tutorial;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI bestText;
    public TextMeshProUGUI currentLevel;
    public TextMeshProUGUI nextLevel;
    public GameObject progress;
    public GameObject scorePref;
    
    public Material ballMat, safeMat, pipeMat, deathMat, bgMat, tailMat;

    private Vector3 touchInitial;
    private bool holding;

    /// <summary>
    /// score carries over between levels and is reset only by restart. best and level are loaded
    /// from PlayerPrefs in Awake.
    /// </summary>
    int score, best, level;
    /// <summary>
    /// Number of floors scored this level; it drives the progress bar height.
    /// </summary>
    int scaleCounter;
    /// <summary>
    /// Index into objects of the next hidden floor to reveal. It starts at 8 after each build.
    /// </summary>
    int activeFloorIndex;

    /// <summary>
    /// Floor prefabs ordered roughly by difficulty. initGame draws up to index 19, so it needs at
    /// least 20 entries for level 7 and above.
    /// </summary>
    public List<GameObject> floors;
    /// <summary>
    /// Every object spawned for the current run, including floors, the top floor, the end object
    /// and revive platforms. All of them are destroyed on restart or level up.
    /// </summary>
    public List<GameObject> objects;
    /// <summary>
    /// Allows one revive per build of the tower. initGame clears it.
    /// </summary>
    private bool usedRevive = false;


    void Awake()
    {
        instance = this;
        ballMat = ball.GetComponent<MeshRenderer>().sharedMaterial;
        best = PlayerPrefs.GetInt("best", 0);
        bestText.SetText("Best: " + best);
        level = PlayerPrefs.GetInt("levelv2", 1);
        currentLevel.SetText(level.ToString());
        nextLevel.SetText((level + 1).ToString());
        gameState = GameState.ingame;
        // Builds the first tower with levelup false, so the score starts at 0.
        initGame(false);
    }

    private void Update()
    {
        // In the end state the drag input is ignored until restart, revive or level up sets the
        // state back to ingame.
        if (gameState != GameState.ingame)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            if (tutorial.activeSelf)
                tutorial.SetActive(false);
            touchInitial = Input.mousePosition;
            holding = true;
        }

        if (Input.GetMouseButtonUp(0))
            holding = false;


        if (holding)
        {
            // The horizontal mouse change since last frame turns the tower 0.3 degrees a pixel at any
            // frame rate; touchInitial is then moved up so each frame uses only its own change.
            float dragX = Input.mousePosition.x - touchInitial.x;
            ballRotater.transform.Rotate(Vector3.up * dragX * 0.3f);
            touchInitial = Input.mousePosition;
        }
    }

    public void increaseScore(int stack)
    {
        // The award grows with the streak and the level. For example, stack 2 on level 3 gives (2
        // + 1) * 3 = 9.
        score += (stack + 1) * level;
        scoreText.SetText(score.ToString());
        bestText.gameObject.SetActive(false);
        scaleCounter++;

        // The bar grows 3/80 per floor and caps at 3. After 40 floors its height is 1.5.
        progress.transform.localScale = new Vector3(2f, Mathf.Min(3f * (scaleCounter / 80f), 3),1); 
        // Each score reveals one more hidden floor below. The first call shows objects[8], the
        // floor built with i = 9, the first one left hidden by initGame.
        if (activeFloorIndex < objects.Count)
        {
            objects[activeFloorIndex].SetActive(true);
        }
        activeFloorIndex++;
        // A "+points" label rises 200 units while it scales in over 0.1 s, holds for 0.3 s,
        // shrinks over 0.2 s and is then destroyed.
        var go = Instantiate(scorePref);
        go.transform.SetParent(gamepanel.transform);
        go.GetComponent<TextMeshProUGUI>().SetText("+" + ((stack + 1) * level));
        go.GetComponent<RectTransform>().localPosition = new Vector3(50f, 200f, 0f);
        go.GetComponent<RectTransform>().localScale = Vector3.zero;
        go.GetComponent<RectTransform>().DOLocalMove(new Vector3(50f, 400f, 0f), 0.3f);
        
        Sequence s = DOTween.Sequence();
        s.Append(go.transform.DOScale(1f, 0.1f).SetEase(Ease.InOutSine));
        s.AppendInterval(.3f);
        s.Append(go.transform.DOScale(0f, 0.2f).SetEase(Ease.InOutSine));
        s.AppendCallback(() =>
        {
            Destroy(go);
        });
    }

    public void levelUp()
    {
        AdManager.current.showAd();
        
        // Reports the finished level before the number is incremented.
        GameAnalytics.NewProgressionEvent (GAProgressionStatus.Complete, "Level", level.ToString(), 1);

        level++;
        PlayerPrefs.SetInt("levelv2", level);
        currentLevel.SetText(level.ToString());
        nextLevel.SetText((level + 1).ToString());
        gameState = GameState.ingame;
        endpanel.SetActive(false);
        // The ball is reset and the camera placed back at the top before the old tower is
        // destroyed and a new one is built.
        BallController.instance.reset();
        Camera.main.transform.position = new Vector3(0f, 4f, -10f);

        foreach (var gO in objects)
        {
            Destroy(gO);
        }
        objects.Clear();
        checkBest();
        // Passing true keeps the score across levels.
        initGame(true);
        BallController.instance.active = true;

    }

    public void playerDead()
    {
        // Called before anything else here. RateUs decides on its own whether to show its popup.
        RateUs.instance.GameOver();
        gameState = GameState.end;
        checkBest();
        endpanel.SetActive(true);
        
        // The revive button appears only if no revive was used on this tower and a rewarded ad can
        // be shown.
        if (!usedRevive && AdManager.current.isIncentivizedAvailable())
            reviveButton.SetActive(true);
    }

    void checkBest()
    {
        if (score > best)
        {
            best = score;
            PlayerPrefs.SetInt("best", best);
        }

        bestText.SetText("Best: " + best);
        bestText.gameObject.SetActive(true);
    }
   

    void initGame(bool levelup)
    {
        usedRevive = false;
        // The palette repeats every six levels. Level 7 uses the first branch, and levels 6 and 12
        // fall to the last one. Channels are written on a 0–255 scale and divided down to 0–1.
        if (level % 6 == 1)
        {
            ballMat.color = new Color(83f, 201f, 227f, 255f) / 255f;
            tailMat.color = new Color(83f, 201f, 227f, 255f) / 255f;
            pipeMat.color = new Color(235f, 185f, 156f)/255f;
            safeMat.color = new Color(245f, 125f, 38f) / 255f;
            deathMat.color = new Color(177f, 40f, 255f)/255f;
            bgMat.color = new Color(55f, 22f, 25f, 255f) / 255f;
        }
        else if (level % 6 == 2)
        {
            ballMat.color = new Color(182f, 238f, 53f, 255f) / 255f;
            tailMat.color = new Color(182f, 238f, 53f, 255f) / 255f;
            pipeMat.color = new Color(231f, 170f, 89f) / 255f;
            safeMat.color = new Color(206f, 112f, 18f) / 255f;
            deathMat.color = new Color(226f, 0f, 24f) / 255f;
            bgMat.color = new Color(41f, 105f, 81f, 245) / 255f;
        }
        else if (level % 6 == 3)
        {
            ballMat.color = new Color(222f, 212f, 40f, 255f) / 255f;
            tailMat.color = new Color(222f, 212f, 40f, 255f) / 255f;
            pipeMat.color = new Color(189f, 189f, 179f) / 255f;
            safeMat.color = new Color(0f, 0f, 0f) / 255f;
            deathMat.color = new Color(218f, 128f, 47f) / 255f;
            bgMat.color = new Color(187f, 238f, 255f, 255f) / 255f;
        }
        else if (level % 6 == 4)
        {
            ballMat.color = new Color(18f, 77f, 84f, 255f) / 255f;
            tailMat.color = new Color(18f, 77f, 84f, 255f) / 255f;
            pipeMat.color = new Color(235f, 187f, 70f) / 255f;
            safeMat.color = new Color(235f, 170f, 45f) / 255f;
            deathMat.color = new Color(206f, 55f, 62f) / 255f;
            bgMat.color = new Color(100f, 187f, 234f, 255f) / 255f;
        }
        else if (level % 6 == 5)
        {
            ballMat.color = new Color(85f, 32f, 255f, 255f) / 255f;
            tailMat.color = new Color(85f, 32f, 255f, 255f) / 255f;
            pipeMat.color = new Color(232f, 242f, 161f) / 255f;
            safeMat.color = new Color(255f, 220f, 59f) / 255f;
            deathMat.color = new Color(249f, 85f, 20f) / 255f;
            bgMat.color = new Color(45f, 4f, 55f, 255f) / 255f;
        }
        else
        {
            ballMat.color = new Color(255f, 190f, 19f, 255f) / 255f;
            tailMat.color = new Color(255f, 190f, 19f, 255f) / 255f;
            pipeMat.color = new Color(193f, 122f, 112f) / 255f;
            safeMat.color = new Color(115f, 31f, 59f) / 255f;
            deathMat.color = new Color(242f, 17f, 51f) / 255f;
            bgMat.color = new Color(187f, 238f, 255f, 255f) / 255f;
        }

        ball.GetComponent<MeshRenderer>().material = ballMat;
        // The progress bar starts empty for every new tower.
        progress.transform.localScale = new Vector3(2f, 0, 1.0f);
        scaleCounter = 0;
        
        if (!levelup)
            score = 0;
        
        // Set before the loop, so floors 1 to 8 start visible and every deeper floor starts
        // hidden.
        activeFloorIndex = 8;

        scoreText.SetText(score.ToString());
        // Builds 74 floors. Each level band draws harder prefabs as i grows, and Random.Range
        // excludes its upper bound, so Range(0, 4) picks from prefabs 0 to 3.
        for (int i = 1; i < 75; i++)
        {
            GameObject tempObj;

            if (level == 1)
            {
                if (i < 20)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i < 50)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(4, 9)]);
                }
                else
                {
                    tempObj = Instantiate(floors[Random.Range(4, 12)]);
                }
            }
            else if (level == 2)
            {
                if (i < 10)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i < 50)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(4, 9)]);
                }
                else
                {
                    tempObj = Instantiate(floors[Random.Range(4, 13)]);
                }
            }
            else if (level < 5)
            {
                if (i < 10)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(0, 4)]);
                }
                else if ((level == 3 && i < 40) || (level != 3 && i < 30))
                {
                    tempObj =
                        Instantiate(floors[Random.Range(4, 9)]);
                }
                else if (i < 70)
                {
                    tempObj = Instantiate(floors[Random.Range(4, 15)]);
                }
                else
                {
                    tempObj = Instantiate(floors[Random.Range(10, 18)]);
                }
            }
            else if(level < 7)
            {
                if (i < 5)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i < 30)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(4, 9)]);
                }
                else if (i < 60)
                {
                    tempObj = Instantiate(floors[Random.Range(4, 15)]);
                }
                else
                {
                    tempObj = Instantiate(floors[Random.Range(8, 19)]);
                }
            }
            else
            {
                if (i < 5)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(0, 4)]);
                }
                else if (i < 30)
                {
                    tempObj =
                        Instantiate(floors[Random.Range(4, 9)]);
                }
                else if (i < 50)
                {
                    tempObj = Instantiate(floors[Random.Range(4, 15)]);
                }
                else
                {
                    tempObj = Instantiate(floors[Random.Range(9, 20)]);
                }
            }

            // A random turn from 0 to 359 degrees about the vertical axis varies where each
            // floor's gaps face.
            tempObj.transform.localEulerAngles = new Vector3(0, Random.Range(0, 360), 0);
            // Floors are spaced 3.2 units apart downward, so floor 74 sits at -236.8, just above
            // the end object at -240.
            tempObj.transform.position = new Vector3(0, -i * 3.2f, 0);
            tempObj.transform.parent = pipe.transform;
            if(i > activeFloorIndex)
                tempObj.SetActive(false);
            objects.Add(tempObj);

        }

        // Prefab 3 is placed at the top at height 0, above floor 1.
        var obj = Instantiate(floors[3]);
        obj.transform.position = new Vector3(0, 0, 0);
        objects.Add(obj);
        var obj2 = Instantiate(levelEndObj);
        obj2.transform.position = new Vector3(0, -240f, 0);
        objects.Add(obj2);
    }

    public void clickedRestart()
    {
        AdManager.current.showAd();
        
        tutorial.SetActive(true);
        gameState = GameState.ingame;
        endpanel.SetActive(false);
        reviveButton.SetActive(false);
        BallController.instance.reset();
        Camera.main.transform.localPosition = new Vector3(0f, 4f, -10f);
        // Splash marks are detached before the floors are destroyed, since some of them may still
        // be parented to floor pieces.
        BallController.instance.UnParentSplashyAnims();
        foreach (var gO in objects)
        {
            Destroy(gO);
        }
        objects.Clear();
        // Passing false resets the score to 0.
        initGame(false);
        BallController.instance.active = true;
    }

    public void clickedRevive()
    {
        reviveButton.SetActive(false);
        usedRevive = true;
        // Only starts the rewarded ad. This method does not call revive itself.
        AdManager.current.ShowIncentivizedAdForContinue();
    }

    public void revive()
    {
        BallController.instance.active = true;
        BallController.instance.stackCount = 0;
        endpanel.SetActive(false);
        gameState = GameState.ingame;
        GameObject obj = Instantiate(revivePrefab);
        objects.Add(obj);
        // The revive platform's last child is retagged justTrigger, so falling through it hides
        // the platform without scoring.
        obj.transform.GetChild(obj.transform.childCount - 1).gameObject.tag = "justTrigger";
        // Passed floors have been deactivated by BallController, so the first active entry is the
        // topmost remaining floor. The platform goes 3 units above it, and the ball and camera
        // move up 3 units with it.
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i].activeSelf)
            {
                obj.transform.position = objects[i].transform.position + new Vector3(0, 3, 0);
                ball.transform.localPosition += new Vector3(0, 3, 0);
                Camera.main.transform.localPosition += new Vector3(0, 3, 0);
                break;
            }
        }

    }
}
