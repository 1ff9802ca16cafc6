/*
 * Runs the tap-to-climb gameplay loop. Each tap or Space press pushes the player, with the
 * sideways direction alternating, and adds to a counter that drives the score, obstacle rows,
 * achievements and difficulty steps. OnStart loads shared assets once and calls ResetRound.
 * OnUpdate then reads input, checks the screen edges and the high-score line, ticks every pooled
 * obstacle and blends the background colour. Obstacle callbacks and the screen edges lead to
 * LoseRound, which offers one continue per round before LossEvaluation handles the rate and ad
 * prompts and restarts. The best height and its tap count persist in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using Com.LuisPedroFonseca.ProCamera2D;

public class InGameState : GameState<InGameState>
{
    /// <summary>
    /// PlayerPrefs keys for the best run's height and its tap count, always written together in
    /// LoseRound.
    /// </summary>
    const string LAST_HIGHSCORE_POS = "Highscore_Pos";
    const string HIGHSCORE_VAL = "Highscore_Val";

    private List<Obstacle> m_GeneratedObstacles = new List<Obstacle>();
    private Player m_Player;
    /// <summary>
    /// Spawn point used by ResetRound; ContinueRound reuses only its x.
    /// </summary>
    private Vector2 m_StartingPosition = new Vector2(-1.722f, -3.187f);
    private GamePlayData m_GameData;
    private AudioClip m_BeepClip;
    private GameObject m_HighScoreLine;
    private ParticleSystem m_DeathParticles;
    private SpriteRenderer m_BackgroundSprite;

    /// <summary>
    /// Screen-pixel y below which taps count before the first tap of a round, set in OnStart.
    /// </summary>
    float m_TapAreaHeight;

    bool m_GameReadyToStart;

    bool m_FirstTap;
    bool m_SecondTap;

    /// <summary>
    /// World-space x of the right screen edge; the player loses once its x leaves the range from
    /// minus this value to this value.
    /// </summary>
    float m_ScreenBorder;

    bool m_GoRight;

    int m_TapCounter;

    /// <summary>
    /// Set once per round when the player climbs above the saved high-score line, so the bonus life
    /// is granted only once.
    /// </summary>
    bool m_PassedHighScore = false;

    DifficultyData m_CurrentDifficulty;
    int m_DifficultyIndex;

    Color m_CurrentCol;
    Color m_ToCol;
    /// <summary>
    /// Blend progress from 0 to 1; OnUpdate lerps the background only while it is below 1.
    /// </summary>
    float m_ColTimer = 1f;

    /// <summary>
    /// Next slot handed out by GetObstacle, both while filling the pool and when cycling through
    /// it.
    /// </summary>
    int m_ObstacleIndex;

    /// <summary>
    /// True while the round still has its one continue; cleared by the first LoseRound.
    /// </summary>
    bool m_Continue;

    Vector2 m_AspectRatioScaleFactor;

    /// <summary>
    /// Losses counted toward the rate-us popup; kept only in memory.
    /// </summary>
    int m_RoundsLostToRate;

    

    protected override void OnStart()
    {
        // Mouse y is measured from the bottom, so this marks the lower 60% of the screen.
        m_TapAreaHeight = Screen.height * 0.6f;

        // Converts the right screen edge to world x; the same value negated is used as the left
        // edge.
        m_ScreenBorder = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x;
        Debug.Log(Screen.height + "    " + Screen.width);



        float constantOptimalRatio = 0.5625f;

        float aspectRatio = (float)Screen.width / Screen.height;
        Debug.Log(Mathf.Exp(aspectRatio - constantOptimalRatio));
        // Example: 1080x1920 gives aspect 0.5625, factor 0 and scale (1,1); 1080x2160 gives aspect
        // 0.5, factor (0.5-0.5625)*e^0.5 ≈ -0.103 and scale ≈ 0.897. Wider screens scale up,
        // narrower ones scale down.
        float aspectRatioFactor = (aspectRatio - constantOptimalRatio) * Mathf.Exp(aspectRatio);
        m_AspectRatioScaleFactor = new Vector2(aspectRatioFactor, aspectRatioFactor) + Vector2.one;

        // Each block below loads or creates its object only when the field is null, so a repeated
        // OnStart reuses them.
        if (m_Player == null)
        { 
            m_Player = new Player("Prefabs/Player", m_StartingPosition);

            ProCamera2D.Instance.AddCameraTarget(m_Player.GameObj.transform, 1, 1, 1);
        
            // The same factor also scales the tap force in AddForce and obstacle size in
            // AddRandomObstacle.
            m_Player.GameObj.transform.localScale *= m_AspectRatioScaleFactor;
        }

        if (m_GameData == null)
        {
            m_GameData = Resources.Load<GamePlayData>("ScriptableData/GameplayData");
        }

        if (m_BeepClip == null)
        {
            m_BeepClip = Resources.Load<AudioClip>("Audio/Beep");
        }

        if (m_HighScoreLine == null)
        {
            GameObject highScore = Resources.Load<GameObject>("Prefabs/HighScore");
            m_HighScoreLine = GameObject.Instantiate(highScore);
        }

        if (m_DeathParticles == null) {
            GameObject particles = Resources.Load<GameObject>("Prefabs/VFX_Death_Particles");
            // Spawned far below the play area at y -100; LoseRound moves it to the player.
            m_DeathParticles = GameObject.Instantiate(particles, new Vector3(0, -100), Quaternion.identity).GetComponent<ParticleSystem>();
        }

        if (m_BackgroundSprite == null) {
            m_BackgroundSprite = GameObject.FindGameObjectWithTag("Background").GetComponent<SpriteRenderer>();
        }

        TeraAudio.Instance.Play2DAudio(Resources.Load<AudioClip>("Audio/HexMusic"), TeraAudio.ChannelType.MUSIC, true);

        // Needs m_Player, m_GameData, m_HighScoreLine and m_BackgroundSprite set above.
        ResetRound();

        

        // These assignments replace any earlier handlers; the continue timer running out is
        // treated like a loss.
        InGameUI.Instance.OnContinueTimerComplete = LossEvaluation;

        GameManager.Instance.OnAppPaused = PauseGame;
        GameManager.Instance.OnAppUnpaused = UnpauseGame;

    }

    

    protected override void OnUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }

        // While paused, no tap handling, edge check, obstacle update or colour blend runs.
        if (GameManager.IsAppPaused)
        {
            return;
        }
        
        bool mousePressedDown = Input.GetMouseButtonDown(0);
        // Only while m_FirstTap is set (new round, continue or unpause) are taps in the upper 40%
        // ignored; afterwards any screen position counts.
        bool pressAboveTapArea = m_FirstTap && (Input.mousePosition.y > m_TapAreaHeight);

        if (Input.GetKeyDown(KeyCode.Space) || mousePressedDown)
        {

            if (m_GameReadyToStart && !pressAboveTapArea)
            {
                // AddForce runs before the counter increments, so on the second tap it sees the
                // m_SecondTap set below on the first tap and fades the intro out.
                AddForce();
                m_TapCounter++;

                if (m_TapCounter == 1 && !m_SecondTap) {
                    InGameUI.Instance.TapText.text = "Keep Tapping!";
                    m_SecondTap = true;
                }

                InGameUI.Instance.ScoreText.text = m_TapCounter.ToString();

                // With ObstacleGenerationPerTap 3, a row spawns on taps 3, 6, 9 and so on.
                if (m_TapCounter % m_CurrentDifficulty.ObstacleGenerationPerTap == 0)
                {
                    AddRandomObstacle();
                }

                // Reports at taps 30, 90, 150 and every 60 after.
                if(m_TapCounter % 60 == 30) {
                    AchievementsManager.Instance.ReportAchievement(m_TapCounter);
                }

                // TapsPerLevel is truncated to int; at 20, difficulty rises on taps 20, 40, 60.
                if (m_TapCounter % (int)m_GameData.TapsPerLevel == 0) {
                    IncreaseDifficulty();
                }

            }
        }

        // Keyboard shortcuts: Return sets lives to two, Ctrl+C zeroes the saved high score and
        // shows it.
        if (Input.GetKeyDown(KeyCode.Return)) {
            m_Player.Lifes = 2;
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C))
        {
            Debug.Log("RESETING PLAYER PREFS");
            PlayerPrefs.SetFloat(LAST_HIGHSCORE_POS, 0);
            PlayerPrefs.SetInt(HIGHSCORE_VAL, 0);
            InGameUI.Instance.ScoreText.text = PlayerPrefs.GetInt(HIGHSCORE_VAL).ToString();
        }

        if (m_Player.GameObj.transform.position.x < -m_ScreenBorder ||
            m_Player.GameObj.transform.position.x > m_ScreenBorder)
        {
            // This guard stops LoseRound from firing every frame while the player stays offscreen
            // after losing.
            if (m_GameReadyToStart) {
                LoseRound();
            }
                
        }
        UpdateObstacles();

        if (!m_PassedHighScore)
        {
            if (m_Player.GameObj.transform.position.y > m_HighScoreLine.transform.position.y)
            {
                // A saved line at y 0 or below gives no bonus; passing a positive one sets lives
                // to two.
                if (m_HighScoreLine.transform.position.y > 0)
                {
                    m_Player.Lifes = 2;
                    m_PassedHighScore = true;
                }
            }
        }

        if (m_ColTimer < 1)
        {
            // At 0.5 per second the blend takes two seconds.
            m_ColTimer += Time.deltaTime * 0.5f;
            m_ColTimer = Mathf.Min(m_ColTimer, 1);
            m_BackgroundSprite.color = Color.Lerp(m_CurrentCol, m_ToCol, m_ColTimer);
        }
    }

    private void AddForce()
    {
        // Torque sign is opposite to the push direction: negative when pushing right.
        m_Player.AddAngularVelocity(m_GoRight ? -m_GameData.Torque : m_GameData.Torque);


        // The first tap of a round, continue or unpause turns physics on and, unless muted,
        // restarts the music from volume 0 and fades it.
        if (m_FirstTap)
        {
            m_Player.SetSimulated(true);

            m_FirstTap = false;

            if (!SettingsManager.Instance.MusicMuted) {
                TeraAudio.Instance.SetChannelVolume(TeraAudio.ChannelType.MUSIC, 0f);
                TeraAudio.Instance.PlayChannel(TeraAudio.ChannelType.MUSIC);
                TeraAudio.Instance.FadeChannel(TeraAudio.ChannelType.MUSIC, 0.4f, 1f, null);
            }


        }

        if (m_SecondTap) {
            m_SecondTap = false;
            InGameUI.Instance.FadeIntroOut();
        }

        // Only the x component flips; both components are scaled per axis by the aspect factor.
        Vector2 force = m_GoRight ? new Vector2(m_GameData.XForce, m_GameData.YForce) * m_AspectRatioScaleFactor : 
            new Vector2(-m_GameData.XForce, m_GameData.YForce) * m_AspectRatioScaleFactor;

        m_Player.ApplyForce(force);
        // The next tap pushes the other way; ResetRound and ContinueRound start with a rightward
        // push.
        m_GoRight = !m_GoRight;

        if (!SettingsManager.Instance.MusicMuted) {
            TeraAudio.Instance.PlaySFX(m_BeepClip, false, 0.2f);
        }
        
    }

    private void AddRandomObstacle()
    {
        // Splits the screen width into equal columns with one obstacle per column, spawned 10
        // units above the player plus a random extra height.
        int obstacles = m_CurrentDifficulty.MaxObstaclesPerRow;
        float spawningHeight = m_Player.GameObj.transform.position.y + 10;

        float possibleSpawningArea = (m_ScreenBorder * 2) / obstacles;

        for (int i = 0; i < obstacles; i++)
        {
            Obstacle obstacle = GetObstacle();
            obstacle.ChangeShape(m_CurrentDifficulty.ObstacleShape);
            obstacle.GameObj.transform.localScale = m_CurrentDifficulty.Scale * m_AspectRatioScaleFactor;

            obstacle.Rotation = m_CurrentDifficulty.ObstacleRotation;

            float obstacleBounds = obstacle.GetBounds();

            // Example: border 3 and 2 obstacles give 3-unit columns; column 1 spans 3+b to 6-b,
            // shifted by -3 to world x b to 3-b, keeping each obstacle's bounds inside its column.
            float leftSpawning = possibleSpawningArea * i + obstacleBounds;
            float rightSpawning = possibleSpawningArea * (i + 1) - obstacleBounds;

            float xPos = Random.Range(leftSpawning, rightSpawning);
            xPos += -m_ScreenBorder;
            float distanceHeight = Random.Range(0, m_CurrentDifficulty.HeightOffset);

            obstacle.GameObj.transform.position = new Vector3(xPos, spawningHeight + distanceHeight);
           
            obstacle.GameObj.transform.rotation = Quaternion.identity;
        }
    }

    private Obstacle GetObstacle()
    {
        Obstacle retObstacle;

        // The pool holds at most 12 obstacles: calls 1 to 12 create them, later calls cycle
        // through them, wrapping the index to 0 once it reaches the count.
        if(m_GeneratedObstacles.Count > 11)
        {
            if (m_ObstacleIndex >= m_GeneratedObstacles.Count)
            {
                m_ObstacleIndex = 0;
            }

            retObstacle = m_GeneratedObstacles[m_ObstacleIndex];
            m_ObstacleIndex++;
        } else
        {
            // Hit and trigger events from each obstacle route to ObstacleHit and ObstacleTrig.
            retObstacle = new Obstacle("Prefabs/Obstacle", ObstacleHit, ObstacleTrig);
            retObstacle.GameObj.name = "Obstacle_" + m_ObstacleIndex;
            m_GeneratedObstacles.Add(retObstacle);
            m_ObstacleIndex++;
        }

        return retObstacle;
    }

    private void ObstacleHit(Collision2D col)
    {
        // With the default single life one hit loses the round; a bonus life absorbs one hit.
        m_Player.Lifes--;

        if (m_Player.Lifes <= 0)
        {
            Debug.Log("LOST ROUND");
            LoseRound();
        }

        // Deactivates the object behind col.otherCollider; it stays in the pool and GetObstacle
        // can hand it out again.
        col.otherCollider.gameObject.SetActive(false);
    }

    private void ObstacleTrig(GameObject obj)
    {
        m_Player.Lifes--;

        // Two obstacles passed in one step can take both lives.
        if (m_Player.Lifes <= 0)
        {
            LoseRound();
        }

        obj.SetActive(false);
    }

    private void UpdateObstacles()
    {
        // Calls Update on every pooled obstacle each frame, whether or not its object is active.
        for (int j = 0; j < m_GeneratedObstacles.Count; j++)
        {
            m_GeneratedObstacles[j].Update();
        }
    }

    void IncreaseDifficulty() {
        m_DifficultyIndex++;
        // Past the last authored difficulty, each step picks a random entry from
        // RandomDifficultyIndexes with no background change; if that list is empty the current
        // difficulty stays. The index keeps growing.
        if (m_DifficultyIndex >= m_GameData.DifficultyArray.Length) {


            if (m_GameData.RandomDifficultyIndexes.Length > 0) {

                int index = Random.Range(0, m_GameData.RandomDifficultyIndexes.Length);
                m_CurrentDifficulty = m_GameData.DifficultyArray[m_GameData.RandomDifficultyIndexes[index]];
            }

        } else {
            m_CurrentDifficulty = m_GameData.DifficultyArray[m_DifficultyIndex];
            LerpBackgroundColour(m_DifficultyIndex);
        }
    }

    void LerpBackgroundColour(int index) {
        m_CurrentCol = m_BackgroundSprite.color;
        m_ToCol = m_GameData.DifficultyArray[index].BackgroundColour;
        m_ColTimer = 0;
    }

    /// <summary>
    /// The first loss of a round (m_Continue true) stops physics and shows the continue panel,
    /// whose timer ends in LossEvaluation. A later loss skips the panel and passes LossEvaluation
    /// to the music fade instead.
    /// </summary>
    void LoseRound() {
        InGameUI.Instance.FadeIntroOut();
        if (m_Continue) {

            m_Continue = false;

            InGameUI.Instance.FadeInContinuePanel();
            m_GameReadyToStart = false;

            m_DeathParticles.transform.position = m_Player.GameObj.transform.position;
            m_DeathParticles.gameObject.SetActive(true);
            m_Player.GameObj.SetActive(false);
            m_Player.ResetForces();
            m_Player.SetSimulated(false);

            TeraAudio.Instance.FadeChannel(TeraAudio.ChannelType.MUSIC, 0f, 1f, null);

            // A new best height saves both height and tap count and posts the count to the
            // leaderboard.
            if (m_Player.GameObj.transform.position.y > PlayerPrefs.GetFloat(LAST_HIGHSCORE_POS))
            {
                Debug.Log("Logging and saving new HIGHSCORES");
                PlayerPrefs.SetInt(HIGHSCORE_VAL, m_TapCounter);
                PlayerPrefs.SetFloat(LAST_HIGHSCORE_POS, m_Player.GameObj.transform.position.y);

                LeaderboardManager.AddScoreToLeaderboard(m_TapCounter);

                PlayerPrefs.Save();
            }
        } else
        {   
            m_GameReadyToStart = false;

            m_DeathParticles.transform.position = m_Player.GameObj.transform.position;
            m_DeathParticles.gameObject.SetActive(true);
            m_Player.GameObj.SetActive(false);

            TeraAudio.Instance.FadeChannel(TeraAudio.ChannelType.MUSIC, 0f, 2f, LossEvaluation);

            if (m_Player.GameObj.transform.position.y > PlayerPrefs.GetFloat(LAST_HIGHSCORE_POS))
            {
                Debug.Log("Logging and saving new HIGHSCORES");
                PlayerPrefs.SetInt(HIGHSCORE_VAL, m_TapCounter);
                PlayerPrefs.SetFloat(LAST_HIGHSCORE_POS, m_Player.GameObj.transform.position.y);

                LeaderboardManager.AddScoreToLeaderboard(m_TapCounter);

                PlayerPrefs.Save();
            }
        }
    }

    void LossEvaluation() {

        // Every ShowRateUsPopup losses the rate popup appears, until the player has rated.
        if (!SettingsManager.Instance.HasAlreadyRated) {
            m_RoundsLostToRate++;

            if (m_RoundsLostToRate >= m_GameData.ShowRateUsPopup) {
                m_RoundsLostToRate = 0;

                InGameUI.Instance.RateUs();
            }
        }

        // Once the saved loss streak exceeds 4, an ad is requested and this method neither
        // restarts the round nor changes the streak; otherwise the streak rises by one and the
        // round restarts.
        if (!SettingsManager.Instance.NoAds)
        {
            //Ad Loss counter
            if (PlayerPrefs.GetInt("LosesInARow") > 4)
            {
                AdsManager.Instance.TryToShowAd(AdsManager.AdType.LOSSES_IN_ROW);
            }
            else
            {
                int currentLossesInARow = PlayerPrefs.GetInt("LosesInARow") + 1;
                PlayerPrefs.SetInt("LosesInARow", currentLossesInARow);
                ResetRound();
            }
        } else
        {
            ResetRound();
        }
    }

    

    public void SetPlayerLife(int value)
    {
        // Also hides the extra-life button, which ResetRound shows again.
        m_Player.Lifes = value;
        InGameUI.Instance.EnableExtraLifeButton(false);
    }

    /// <summary>
    /// Full restart: player back at the spawn with physics off, obstacles destroyed, lives 1,
    /// difficulty and background back to index 0, and the continue restored.
    /// </summary>
    public void ResetRound()
    {

        m_Player.GameObj.SetActive(true);
        m_Player.SetSimulated(false);
        m_Player.GameObj.transform.position = m_StartingPosition;

        m_Player.GameObj.transform.rotation = Quaternion.identity;

        m_GoRight = true;

        m_GameReadyToStart = true;


        m_FirstTap = true;
        m_SecondTap = false;
        m_TapCounter = 0;
        InGameUI.Instance.TapText.text = "Tap!";


        for (int i = 0; i < m_GeneratedObstacles.Count; i++)
        {
            // Obstacles are destroyed rather than kept, so GetObstacle refills the pool from
            // empty.
            GameObject.Destroy(m_GeneratedObstacles[i].GameObj);
        }
        m_GeneratedObstacles.Clear();

        m_ObstacleIndex = 0;

        m_Player.Lifes = 1;



        m_PassedHighScore = false;
        // The line moves only if a positive height is saved; otherwise it stays where it is.
        if (PlayerPrefs.GetFloat(LAST_HIGHSCORE_POS) > 0)
        {
            m_HighScoreLine.transform.position = new Vector3(m_HighScoreLine.transform.position.x, 
                PlayerPrefs.GetFloat(LAST_HIGHSCORE_POS), 0);
        }

        m_CurrentDifficulty = m_GameData.DifficultyArray[0];
        m_DifficultyIndex = 0;
        LerpBackgroundColour(0);

        InGameUI.Instance.EnableExtraLifeButton(true);

        m_Continue = true;

        InGameUI.Instance.ScoreText.text = PlayerPrefs.GetInt(HIGHSCORE_VAL).ToString();
        InGameUI.Instance.FadeIntroIn();
        
        TeraAudio.Instance.StopChannel(TeraAudio.ChannelType.MUSIC);
        TeraAudio.Instance.SetChannelVolume(TeraAudio.ChannelType.MUSIC, 0.4f);
    }

    /// <summary>
    /// Resumes at the height where the player died, with x reset, obstacles cleared and lives 1.
    /// Tap count, difficulty and the cleared m_Continue are kept, so the next loss ends the round.
    /// </summary>
    public void ContinueRound() {

        InGameUI.Instance.FadeOutContinuePanel();



        m_Player.GameObj.SetActive(true);
        m_Player.SetSimulated(false);

        Vector3 oldPosition = m_Player.GameObj.transform.position;

        m_Player.GameObj.transform.position = new Vector2(m_StartingPosition.x, oldPosition.y);
        m_Player.GameObj.transform.rotation = Quaternion.identity;

        m_GoRight = true;

        m_GameReadyToStart = true;

        // m_SecondTap is left alone, so the intro fade is not repeated; the next tap re-enables
        // physics.
        m_FirstTap = true;

        

        for (int i = 0; i < m_GeneratedObstacles.Count; i++)
        {
            GameObject.Destroy(m_GeneratedObstacles[i].GameObj);
        }
        m_GeneratedObstacles.Clear();

        m_Player.Lifes = 1;
        m_Player.ResetForces();
    }


    void PauseGame() {
        m_Player.SetSimulated(false);
        TeraAudio.Instance.StopAll();
    }

    void UnpauseGame() {
        m_Player.SetSimulated(false);
        // The next tap goes through AddForce's first-tap branch, enabling physics and, unless
        // muted, restarting the music stopped in PauseGame.
        m_FirstTap = true;
    }
}
