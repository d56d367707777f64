/*
 * Plays the game end to end by sending text commands through Host.Run, each of which must return
 * an empty string, then checks scene names, the status text, the sounds played and private fields
 * read with Inspector. Each test begins with Host.Start, mostly through StartRound, which clicks
 * the menu point that loads the Game scene and returns the Player. Time is advanced with "wait"
 * commands, or through WaitUntil where the exact frame may vary. Parallel runs are disabled for
 * the assembly because the tests share static engine state such as Engine.scene,
 * GameManager.instance and Time.time.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the game, played from the Menu with the example's commands through the scenes
/// it builds, and the rules each job rests on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Any non-empty reply fails the test at the command that produced it.
    /// </summary>
    static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Equal("", Host.Run(command));
        }
    }

    /// <summary>
    /// Point (480, 416) is the button that loads Game, as the first test also shows. The Player is
    /// then found by its "Player" tag.
    /// </summary>
    static Player StartRound()
    {
        Host.Start();
        Play("mouse 480 416", "click left", "wait 2");
        Assert.Equal("Game", Engine.sceneName);
        return GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
    }

    /// <summary>
    /// Enemies and Coins are rebuilt on every read, so a stored array is only a snapshot of one
    /// frame.
    /// </summary>
    static Enemy[] Enemies => Engine.objects.Select(g => g.GetComponent<Enemy>()).Where(e => e != null).ToArray();

    static Coin[] Coins => Engine.objects.Select(g => g.GetComponent<Coin>()).Where(c => c != null).ToArray();

    /// <summary>
    /// Names of the clips in the GameManager AudioSource's played list, so a sound counts once it
    /// has been played at any point in the round.
    /// </summary>
    static string[] Sounds => GameManager.instance.GetComponent<AudioSource>().played.Select(c => c.name).ToArray();

    /// <summary>
    /// Converts a world point to screen pixels through the main camera, so the mouse command aims
    /// at that point.
    /// </summary>
    static void Aim(Vector3 world)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        Play($"mouse {screen.x} {screen.y}");
    }

    /// <summary>
    /// Advances one frame at a time until done holds or the frame budget runs out, then asserts
    /// done, so a timeout fails here rather than at a later, less telling assertion.
    /// </summary>
    static void WaitUntil(Func<bool> done, int frames = 600)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Play("wait 1");
        }
        Assert.True(done());
    }

    /// <summary>
    /// Vector2.Distance receives the positions through Unity's implicit Vector3-to-Vector2
    /// conversion, so z is ignored.
    /// </summary>
    static float Distance(Component a, Component b) => Vector2.Distance(a.transform.position, b.transform.position);

    /// <summary>
    /// The private field is named "dir" plus the pose, for example "dirUp"; the Vector2 widens to a
    /// Vector3 with z 0 so it can be compared with localPosition.
    /// </summary>
    static Vector3 Rest(GameObject fist, string pose) => Inspector.Get<Vector2>(fist.GetComponent<Fist>(), "dir" + pose);

    [Fact]
    public void MenuSetsTheWindowPointsTheFistsAtTheHoveredButtonAndLoadsItsScene()
    {
        Host.Start();
        Play("mouse 480 416", "wait 1");
        // Hovering the lower button at y 416 turns both fists Up, and the upper button at y 224
        // turns them Down.
        Assert.Equal((960, 640), (Screen.width, Screen.height));
        Assert.Contains("LeftHand Up\nRightHand Up\n", Host.Run("status"));
        Play("mouse 480 224", "wait 1");
        Assert.Contains("LeftHand Down\nRightHand Down\n", Host.Run("status"));

        var fist = GameObject.FindGameObjectWithTag("LeftHand").GetComponent<Fist>();
        fist.SetPosition("Sideways");
        // After SetPosition("Sideways") the status still reads Down, so that name does not change
        // the reported pose.
        Assert.Contains("LeftHand Down\n", Host.Run("status"));

        Play("mouse 480 416", "click left", "wait 1");
        Assert.Equal("Game", Engine.sceneName);
    }

    [Fact]
    public void ControlsReturnToTheMenuOnCancelOrAClick()
    {
        Host.Start();
        Play("mouse 480 224", "click left", "wait 1");
        Assert.Equal("Controls", Engine.sceneName);
        Play("press cancel", "wait 1");
        Assert.Equal("Menu", Engine.sceneName);
        // The mouse still rests at (480, 224) from the first command, so this click opens Controls
        // again, and the click after it leaves Controls just as Cancel does.
        Play("click left", "wait 1");
        Assert.Equal("Controls", Engine.sceneName);
        Play("click left", "wait 1");
        Assert.Equal("Menu", Engine.sceneName);
    }

    [Fact]
    public void RoundStartsWithHiddenScreensMusicHealthAndAnEnemyOffScreenAndEscOrRLeaveIt()
    {
        var player = StartRound();
        var manager = GameManager.instance;
        Assert.Same(player.gameObject, manager.GetPlayer());
        // The screen bounds span 15 by 10 world units centred on the origin, and many later checks
        // treat anything past them as off screen.
        Assert.Equal((-7.5f, -5f, 7.5f, 5f), (manager.screenMin.x, manager.screenMin.y, manager.screenMax.x, manager.screenMax.y));
        var audio = manager.GetComponent<AudioSource>();
        Assert.True(audio.loop);
        Assert.Equal("song", audio.clip.name);
        Assert.Contains("song", Sounds);
        string status = Host.Run("status");
        Assert.Contains("health bar: " + string.Concat(Enumerable.Repeat("gold ", 14)) + "silver\n", status);
        Assert.Contains("Win screen alpha 0.00\nLose screen alpha 0.00\n", status);
        Vector3 spawn = Assert.Single(Enemies).transform.position;
        // beyond is the distance past the nearer edge on the axis where the spawn lies furthest
        // out. For example, a spawn at (8.95, 2) gives max(1.45, -3) = 1.45.
        float beyond = Math.Max(Math.Abs(spawn.x) - 7.5f, Math.Abs(spawn.y) - 5f);
        Assert.InRange(beyond, 1.4f, 1.5f);

        // The player walks away from the origin first, so finding the new player back at (0, 0)
        // proves that R rebuilt the round. The old GameManager comparing equal to null shows it
        // was destroyed.
        Play("hold right", "wait 30", "press r", "wait 1");
        Assert.True(manager == null);
        Assert.Equal(new Vector3(0, 0, 0), GameManager.instance.GetPlayer().transform.position);
        Play("press cancel", "wait 1");
        Assert.Equal("Menu", Engine.sceneName);
    }

    [Fact]
    public void PlayerMovesAtItsSpeedOnScreenFacingTheMouseAndEverythingSortsByHeight()
    {
        var player = StartRound();
        var legs = Inspector.Get<GameObject>(player, "legs").GetComponent<Animator>();
        var fistLeft = Inspector.Get<GameObject>(player, "fistLeft");
        Aim(new Vector3(0, 5, 0));
        Play("hold right down", "wait 30");
        // Thirty frames of right plus down move the player 2 units on each axis.
        Assert.Equal(2f, player.transform.position.x, 2);
        Assert.Equal(-2f, player.transform.position.y, 2);
        Assert.True(legs.GetBool("isMoving"));
        Assert.Equal("goUp", player.GetComponent<Animator>().state);
        Assert.Equal(Rest(fistLeft, "Up"), fistLeft.transform.localPosition);
        Play("hold", "wait 2");
        Assert.False(legs.GetBool("isMoving"));
        // Once the player stands still at y -2, its order is 200, that is -round(y*100). Plants
        // use the same rule offset by -65, and a coin lands within 5 of -y*100.
        Assert.Equal(200, player.GetComponent<SpriteRenderer>().sortingOrder);

        Aim(new Vector3(-7, -4, 0));
        Play("hold right down", "wait 120");
        // 120 frames at 2 units per 30 frames would add 8 units to each axis, reaching (10, -10).
        // The player is instead clamped at the corner (7.5, -5).
        Assert.Equal((7.5f, -5f), (player.transform.position.x, player.transform.position.y));
        Assert.Equal("goLeft", player.GetComponent<Animator>().state);
        Assert.Equal(Rest(fistLeft, "Left"), fistLeft.transform.localPosition);

        Assert.All(Engine.objects.Where(g => g.GetComponent<Plant>() != null), plant =>
            Assert.Equal(-Mathf.RoundToInt(plant.transform.position.y * 100) - 65, plant.GetComponent<SpriteRenderer>().sortingOrder));
        Play("press jump", "wait 2");
        var coin = Assert.Single(Coins);
        Assert.InRange(coin.GetComponent<SpriteRenderer>().sortingOrder + coin.transform.position.y * 100, -5, 5);
    }

    [Fact]
    public void PunchReachesNoFurtherThanTheArmAndHitsAnEnemyInRangeOnce()
    {
        var player = StartRound();
        var fist = Inspector.Get<GameObject>(player, "fistLeft");
        Aim(new Vector3(2, 5, 0));
        Play("click left");
        float reach = 0;
        for (int i = 0; i < 30; i++)
        {
            Play("wait 1");
            reach = Math.Max(reach, fist.transform.localPosition.magnitude);
        }
        // The fist's furthest local offset during a punch is 1.5 units, and within 30 frames it is
        // back at rest.
        Assert.Equal(1.5f, reach, 2);
        Assert.Equal(Rest(fist, "Up"), fist.transform.localPosition);

        var enemy = Assert.Single(Enemies);
        var cam = Camera.main.GetComponent<Cam>();
        WaitUntil(() => Distance(enemy, player) < 1.9f);
        float before = Distance(enemy, player);
        Aim(enemy.transform.position);
        Play("click left");
        WaitUntil(() => enemy.health < 10, 20);
        // A punch takes 5 of the enemy's 10 health, moves the camera off its original position and
        // plays a sound whose name begins with "punch".
        Assert.Equal(5, enemy.health);
        Assert.NotEqual(cam.originalPos, cam.transform.position);
        Assert.Contains(Sounds, s => s.StartsWith("punch"));
        Play("wait 30");
        // During the next 30 frames the health stays at 5, so one punch hits only once. Meanwhile
        // the enemy is pushed back, the camera returns to its original position and the fist rests
        // Left.
        Assert.Equal(5, enemy.health);
        Assert.True(Distance(enemy, player) > before);
        Assert.Equal(cam.originalPos, cam.transform.position);
        Assert.Equal(Rest(fist, "Left"), fist.transform.localPosition);

        enemy.health = 20;
        WaitUntil(() => Distance(enemy, player) < 1.8f);
        Aim(enemy.transform.position);
        Play("click left", "wait 2", "click right");
        // With health set to 20, a left punch and a right punch two frames apart must both land,
        // taking 5 each down to 10. The later hit must push the enemy more than 0.5 units within
        // 14 frames.
        WaitUntil(() => enemy.health == 10, 20);
        float second = Distance(enemy, player);
        Play("wait 14");
        Assert.True(Distance(enemy, player) > second + 0.5f);
    }

    [Fact]
    public void EnemyAtZeroHealthDiesDropsItsPurseCountsAKillAndTheLastIsReplaced()
    {
        var player = StartRound();
        var enemy = Assert.Single(Enemies);
        // Alternate fists until the enemy's health is 5 or less, with at most ten attempts. The
        // right punch after the loop must bring the health to zero.
        for (int i = 0; i < 10 && enemy.health > 5; i++)
        {
            WaitUntil(() => Distance(enemy, player) < 1.8f);
            Aim(enemy.transform.position);
            Play(i % 2 == 0 ? "click left" : "click right", "wait 15");
        }
        WaitUntil(() => Distance(enemy, player) < 1.8f);
        Aim(enemy.transform.position);
        Play("click right");
        // Coins already in flight are recorded, so only the coins released by the death are
        // compared with the purse.
        var flying = Coins.Where(c => c.isFlying).ToArray();
        WaitUntil(() => enemy.isDead, 20);

        Assert.Equal(Inspector.Get<int>(enemy, "purse"), Coins.Count(c => c.isFlying && !flying.Contains(c)));
        Assert.Contains("enemyDeath", Sounds);
        Assert.False(Inspector.Get<GameObject>(enemy, "fistLeft").activeSelf || Inspector.Get<GameObject>(enemy, "fistRight").activeSelf
            || Inspector.Get<GameObject>(enemy, "legs").activeSelf);
        Assert.Equal(1, Inspector.Get<int>(GameManager.instance, "killCount"));
        // The dead enemy still appears among Enemies, so two entries mean one replacement arrived,
        // while GetEnemies lists only that replacement.
        Assert.Equal(2, Enemies.Length);
        Assert.Single(GameManager.instance.GetEnemies());
    }

    [Fact]
    public void JumpThrowsACoinToTheMouseForOneHealthButNeverTheLast()
    {
        var player = StartRound();
        Aim(new Vector3(4, -3, 0));
        Play("press jump", "wait 1");
        // A throw costs one health, from 44 to 43. The coin flies inactive until it lands exactly
        // on the aimed point.
        Assert.Equal(43, player.health);
        var coin = Assert.Single(Coins);
        Assert.True(coin.isFlying && !coin.isActive);
        WaitUntil(() => coin.isActive, 500);
        Assert.Equal(new Vector3(4, -3, 0), coin.transform.position);

        player.health = 1;
        Play("press jump", "wait 1");
        // At one health the jump neither spends health nor creates a coin.
        Assert.Equal(1, player.health);
        Assert.Single(Coins);
    }

    [Fact]
    public void LandedCoinPaysThePlayerOnceAndTheSameCoinFliesAgainThenFillsAnEnemysPurse()
    {
        var player = StartRound();
        Aim(new Vector3(3, 0, 0));
        Play("press jump", "wait 1");
        var coin = Assert.Single(Coins);
        // Starting at the origin and holding right, the player reaches the coin at (3, 0) after it
        // lands and is paid back to 44.
        Play("hold right", "wait 20");
        Assert.Equal(43, player.health);
        WaitUntil(() => coin.isActive, 500);
        WaitUntil(() => player.health == 44, 30);
        Play("hold");
        Assert.Contains("coin", Sounds);
        float landed = coin.transform.position.y;
        Play("wait 15");
        // Fifteen frames after paying, the coin has risen and begun to fade.
        Assert.True(coin.transform.position.y > landed && coin.GetComponent<SpriteRenderer>().color.a < 1);
        Play("wait 60");
        // After 60 more frames the health is still 44, so one coin pays only once.
        Assert.Equal(44, player.health);

        var enemy = Assert.Single(Enemies);
        int purse = Inspector.Get<int>(enemy, "purse");
        Aim(enemy.transform.position);
        Play("press jump", "wait 1");
        // The throw reuses the same Coin object rather than creating another, and this time the
        // coin fills the enemy's purse.
        Assert.Same(coin, Assert.Single(Coins));
        WaitUntil(() => Inspector.Get<int>(enemy, "purse") > purse);
        Assert.Contains("enemyCoin", Sounds);
    }

    [Fact]
    public void EnemiesChaseGoForCoinsFirstPunchAndLeaveWhenFullBringingTwoMore()
    {
        var player = StartRound();
        var enemy = Assert.Single(Enemies);
        float start = Distance(enemy, player);
        Play("wait 60");
        // Within 60 frames the enemy must close in by more than one unit.
        Assert.True(Distance(enemy, player) < start - 1);

        Vector3 toward = enemy.transform.position - player.transform.position;
        // The player is still at the origin, so this offset, shortened to at most 2 units, is also
        // the world point the coin is thrown at.
        Aim(Vector3.ClampMagnitude(toward, 2));
        Play("press jump", "wait 1");
        var coin = Assert.Single(Coins);
        WaitUntil(() => coin.isActive && Distance(coin, enemy) < 2);
        // The enemy first targets the landed coin's exact position, and only after that does it
        // punch the player below 43.
        WaitUntil(() => coin.transform.position == Inspector.Get<Vector2>(enemy, "target"), 60);
        WaitUntil(() => player.health < 43);

        // Once the purse holds four coins, the enemy's target lies outside the screen bounds.
        WaitUntil(() => Inspector.Get<int>(enemy, "purse") >= 4, 1800);
        Vector2 exitTarget = Inspector.Get<Vector2>(enemy, "target");
        Assert.True(Math.Abs(exitTarget.x) > 7.5f || Math.Abs(exitTarget.y) > 5f);
        int count = 0;
        // count is refreshed before every frame until the enemy goes inactive, so it holds the
        // enemy total from just before it left. Two more must then exist.
        for (int i = 0; i < 600 && enemy.gameObject.activeSelf; i++)
        {
            count = Enemies.Length;
            Play("wait 1");
        }
        Assert.False(enemy.gameObject.activeSelf);
        Vector3 exit = enemy.transform.position;
        Assert.True(Math.Abs(exit.x) > 7.5f || Math.Abs(exit.y) > 5f);
        Assert.Equal(count + 2, Enemies.Length);
    }

    [Fact]
    public void HitPlayerLosesHealthBlinksUntouchableDropsCoinsAndDiesAtZero()
    {
        var player = StartRound();
        WaitUntil(() => player.health < 44);
        // A hit costs 3 health, from 44 to 41, and drops 3 flying coins. The bar falls to 13 gold
        // icons and a silver one, since 41 = 13*3 + 2.
        Assert.Equal(41, player.health);
        Assert.Contains("health bar: " + string.Concat(Enumerable.Repeat("gold ", 13)) + "silver\n", Host.Run("status"));
        Assert.Equal(3, Coins.Count(c => c.isFlying));
        var enemy = Enemies.Single();
        float hit = Time.time;
        float faintest = 1;
        // Each frame the player walks away from the enemy so that no second hit lands. The health
        // must hold at 41 while the sprite blinks down to alpha 0.4.
        while (player.isInvuln)
        {
            Play(enemy.transform.position.x < player.transform.position.x ? "hold left" : "hold right", "wait 1");
            Assert.Equal(41, player.health);
            faintest = Math.Min(faintest, player.GetComponent<SpriteRenderer>().color.a);
        }
        // Invulnerability lasts between 0.65 and 0.68 seconds after the hit.
        Assert.InRange(Time.time - hit, 0.65f, 0.68f);
        Assert.Equal(0.4f, faintest);
        Assert.Equal(1f, player.GetComponent<SpriteRenderer>().color.a);

        Play("hold");
        // At 3 health the next hit brings the player to exactly 0.
        player.health = 3;
        WaitUntil(() => player.isDead);
        Assert.Equal(0, player.health);
        Assert.Contains("death", Sounds);
        var fist = Inspector.Get<GameObject>(player, "fistRight");
        Assert.Equal(Rest(fist, "Dead"), fist.transform.localPosition);
        Assert.False(Inspector.Get<GameObject>(player, "legs").activeSelf);
        Play("wait 120");
        Assert.Contains("Lose screen alpha 1.00\n", Host.Run("status"));
        // Time 13 is past the 12.5 second first wave, so a wave counter still at 0 shows that no
        // wave followed the death. By then every enemy must have gone inactive off screen.
        WaitUntil(() => Time.time > 13 && Enemies.All(e => !e.gameObject.activeSelf), 1200);
        Assert.All(Enemies, e => Assert.True(Math.Abs(e.transform.position.x) > 7.5f || Math.Abs(e.transform.position.y) > 5f));
        Assert.Equal(0, Inspector.Get<int>(GameManager.instance, "wave"));
    }

    [Fact]
    public void HealthBarShowsThreeHealthAnIconGoldSilverAndBronze()
    {
        StartRound();
        string gold = string.Concat(Enumerable.Repeat("gold ", 14));
        Aim(new Vector3(5, 4, 0));
        Assert.Contains("health bar: " + gold + "silver\n", Host.Run("status"));
        Play("press jump", "wait 1");
        Assert.Contains("health bar: " + gold + "bronze\n", Host.Run("status"));
        Play("press jump", "wait 1");
        // Each icon holds 3 health. At 44 the remainder of 2 shows silver, at 43 the remainder of
        // 1 shows bronze, and at 42 only the 14 gold icons remain.
        Assert.Contains("health bar: " + gold.Trim() + "\n", Host.Run("status"));
    }

    [Fact]
    public void ExactlyFortyFiveHealthWinsEveryEnemyFallsAndNoneComesAfter()
    {
        var player = StartRound();
        Play("wait 60");
        var enemy = Assert.Single(Enemies);
        Vector3 here = player.transform.position;
        // A coin thrown from and to the player's own position pays on the next frame, raising 44
        // to the winning 45.
        GameManager.instance.AddCoin(here).GetComponent<Coin>().ThrowMe(here, here);
        Play("wait 1");
        Assert.Equal(45, player.health);
        Assert.Contains("victory", Sounds);
        Assert.True(enemy.isDead);
        // The enemy falls from the win rather than from a kill, so killCount stays 0. The only
        // coin is the one just thrown.
        Assert.Equal(0, Inspector.Get<int>(GameManager.instance, "killCount"));
        Assert.Single(Coins);
        Play("wait 120");
        Assert.Contains("Win screen alpha 1.00\n", Host.Run("status"));
        WaitUntil(() => Time.time > 13, 800);
        // After the first wave time has passed, still only the one enemy exists.
        Assert.Single(Enemies);
    }

    [Fact]
    public void WavesComeFasterDownToSevenAndAHalfSecondsWithUpToThreeEnemiesButNeverNineAlive()
    {
        var player = StartRound();
        // Health is raised so the player survives all twelve waves.
        player.health = 1000;
        float previous = Time.time;
        int most = 0;
        for (int wave = 1; wave <= 12; wave++)
        {
            int before;
            int alive;
            // before and alive are taken at the start of each frame, so when the loop ends they
            // describe the frame in which the wave counter advanced.
            do
            {
                before = Enemies.Length;
                alive = GameManager.instance.GetEnemies().Count;
                Play("wait 1");
                most = Math.Max(most, GameManager.instance.GetEnemies().Count);
            } while (Inspector.Get<int>(GameManager.instance, "wave") < wave);
            // The gap between waves shrinks by 0.5 seconds from 12.5 and stops at 7.5. Wave 5
            // comes 10.5 seconds after the one before it, and waves 11 and 12 come 7.5 seconds
            // apart.
            Assert.Equal(Math.Max(12.5f - 0.5f * (wave - 1), 7.5f), Time.time - previous, 2);
            // wave/3 uses integer division, so waves 1 and 2 spawn one enemy, waves 3 to 5 spawn
            // two, and later waves spawn three.
            int count = Math.Min(wave / 3 + 1, 3);
            Assert.Equal(count, Inspector.Get<int>(GameManager.instance, "spawnCount"));
            // Spawns are limited to the room left below 8 alive. For example, 7 alive with a count
            // of 3 adds only one enemy.
            Assert.Equal(Math.Min(count, 8 - alive), Enemies.Length - before);
            previous = Time.time;
        }
        // The alive count must reach 8 at some frame and never exceed it.
        Assert.Equal(8, most);
    }
}
