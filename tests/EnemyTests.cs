/*
 * Exercises the enemy animals of a built scene. Each test resets the static game state through
 * Hunt and places pooled animals through Place as the spawner would. It then steps the loop a set
 * number of times and asserts on positions, clips, health bars, tags, kill and currency tallies
 * and pool contents. Provoke and SendMessage stand in for the player and the renderer, so the
 * animals are reached only through their public members and messages.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static Constants.EnemyType;

// On the scene that example/Scene.cs builds. The tests share static state, so they stay in one
// class, which xunit runs one test at a time, and each starts on an emptied scene.
public class EnemyTests
{
    private Scene scene;

    /// <summary>
    /// The seed is set before Scene.Build, so each build draws the same random sequence for a given
    /// seed. The static Controller tallies are zeroed so that counts from an earlier test cannot
    /// leak in. The single step after building is what puts the first group in play, which
    /// GroupsArePlacedAroundThePlayerEveryTenSeconds expects.
    /// </summary>
    private void Hunt(Constants.ExtraType extra = Constants.ExtraType.kExtraNone, bool battle = false, int seed = 1)
    {
        Loop.Clear();
        Random.seed = seed;
        Controller.gameType = battle ? Constants.GameType.kGameTypeBattles : Constants.GameType.kGameTypeNormal;
        Controller.currency = 0;
        // Nine slots, matching the nine type values that
        // HuntStartPoolsEveryTypeAndTheFoxMateVariant counts.
        Controller.kills = new int[9];
        scene = Scene.Build(extra);
        Loop.Run(1);
    }
    /// <summary>
    /// Where(e =&gt; e) uses Object's implicit bool, so a destroyed animal drops out of the pool
    /// count, which is how DeadAnimalOutOfViewIsReusedAndAnExtraOneLeavesThePool sees 35.
    /// </summary>
    private Enemy[] Pool() => scene.pool.Cast<Transform>().Select(t => t.GetComponent<Enemy>()).Where(e => e).ToArray();
    private Enemy[] InPlay() => Pool().Where(e => e.gameObject.activeSelf).ToArray();
    // Places a free pooled animal as EnemyGenerator.AddEnemy does, then runs the frame of its Start.
    private Enemy Place(Constants.EnemyType type, float x, float z, float y = 0.0f)
    {
        // First throws when no free animal of that type is left, so a test can place no more of a
        // type than the pool holds.
        Enemy enemy = Pool().First(e => e.IsFree() && e.Type == type);
        // Activation comes first, so the stub's Wake has sent Awake before Init and the position
        // are set.
        enemy.gameObject.SetActive(true);
        enemy.transform.position = new Vector3(x, y, z);
        enemy.Init();
        Loop.Run(1);
        return enemy;
    }
    // As the player does: a caller makes it unsafe, then provokes it.
    private static Enemy Provoke(Enemy enemy)
    {
        enemy.IsSafe = false;
        enemy.Provoked();
        return enemy;
    }
    /// <summary>
    /// OnBecameInvisible is sent to this renderer's object because SendMessage reaches only the
    /// behaviours on the one game object it is called on.
    /// </summary>
    private static GameObject Body(Enemy enemy) => enemy.GetComponentInChildren<EnemyRenderer>().gameObject;

    [Fact]
    public void HuntStartPoolsEveryTypeAndTheFoxMateVariant()
    {
        Hunt();
        // Counts per type value in order: Range(1, 9) maps index i to type i + 1, so max[0] is the
        // count of type 1. The counts sum to 36 animals.
        int[] max = { 2, 6, 2, 2, 4, 8, 4, 4, 4 };
        Assert.Equal(max, Enumerable.Range(1, 9).Select(t => Pool().Count(e => (int)e.Type == t)));
        Assert.All(Pool(), e => Assert.Equal(0.5f, e.transform.localScale.x));
        Assert.All(Pool().Where(e => !e.gameObject.activeSelf), e => Assert.True(e.IsFree()));
        Hunt(Constants.ExtraType.kExtraFoxMate);
        Assert.All(Pool().Where(e => e.Type == kEnemyFox), e => Assert.Equal(Constants.ExtraType.kExtraFoxMate, e.extra));
    }

    [Fact]
    public void GroupsArePlacedAroundThePlayerEveryTenSeconds()
    {
        Hunt();
        Enemy[] first = InPlay();
        Assert.InRange(first.Length, 3, 5);
        foreach (Enemy e in first)
        {
            Assert.True(e.CanProvoke() && e.IsSafe);
            Assert.Equal(scene.gameController.GetEnemyTag(e.Type), e.gameObject.tag);
            Assert.Equal(e.maxHealth, e.energyBar.valueCurrent);
            Assert.Equal(Color.green, e.energyBar.GetComponent<EnergyBarToolkit.FilledRenderer3D>().textureBarColor);
            // Every placed animal lies between 1 and 100 units from the origin.
            Assert.InRange(e.transform.position.magnitude, 1.0f, 100.0f);
        }
        Loop.Run(500);
        // After 500 more steps, exactly one more group of 3 to 5 has joined the first.
        Assert.InRange(InPlay().Length, first.Length + 3, first.Length + 5);
    }

    [Fact]
    public void BattlePlacesItsCountOfTheBattleTypeAtOnceAndCloser()
    {
        Controller.battleType = kEnemyPuma;
        Controller.battleEnemyCount = 4;
        Hunt(battle: true);
        Assert.Equal(4, InPlay().Length);
        Assert.All(Pool(), e => Assert.Equal(kEnemyPuma, e.Type));
        Assert.Equal(20.0f, scene.generator.placementDifference);
        // No group follows: no puma is placed anew.
        for (int i = 0; i < 550; i++)
        {
            Vector3[] before = InPlay().Select(e => e.transform.position).ToArray();
            Loop.Run(1);
            // Each animal must move less than 1 unit per step. Zip pairs by index in pool order,
            // so a newly activated animal would misalign the pairs.
            Assert.All(InPlay().Zip(before), p => Assert.True(Vector3.Distance(p.First.transform.position, p.Second) < 1.0f));
        }
    }

    [Fact]
    public void ProvokedAttackerClosesInAndHarmlessAnimalRunsOff()
    {
        Hunt();
        Enemy wolf = Provoke(Place(kEnemyWolf, 0.0f, -40.0f));
        Enemy rabbit = Provoke(Place(kEnemyRabbit, 5.0f, 15.0f));
        Loop.Run(50);
        // The wolf starts 40 from the origin, so ending 30 to 37 away means it closed in by 3 to
        // 10 units in 50 steps.
        Assert.InRange(wolf.transform.position.magnitude, 30.0f, 37.0f);
        // The rabbit started at z 15 and must end past 19, at least 4 units farther out.
        Assert.True(rabbit.transform.position.z > 19.0f);
    }

    [Fact]
    public void AnimalTurnsWhileSomethingIsAheadAndKeepsItsRoll()
    {
        Hunt();
        Enemy rabbit = Provoke(Place(kEnemyRabbit, 0.0f, 10.0f));
        // The bear stands 1.2 units beyond the rabbit on the z axis, directly in its path.
        Place(kEnemyBear, 0.0f, 11.2f);
        // Turning, nothing resets its roll, and the ground alignment keeps it.
        rabbit.transform.Rotate(new Vector3(0.0f, 0.0f, 10.0f));
        Loop.Run(1);
        Assert.InRange(rabbit.transform.eulerAngles.z, 9.0f, 10.0f);
        Loop.Run(4);
        // forward.z below 0.9 means the heading is more than about 26 degrees off the +z axis,
        // since cos 26° ≈ 0.9.
        Assert.True(rabbit.transform.forward.z < 0.9f);
    }

    [Fact]
    public void RayDownAlignsTheAnimalToASlope()
    {
        Hunt();
        GameObject slope = new GameObject("Slope");
        slope.tag = "Terrain";
        slope.AddComponent<Collider>().size = new Vector3(40.0f, 10.0f, 40.0f);
        slope.transform.position = new Vector3(0.0f, 5.0f, 30.0f);
        slope.transform.rotation = Quaternion.Euler(new Vector3(20.0f, 0.0f, 0.0f));
        // The centre of the top face of the 40 by 10 by 40 box, taken into world space, so the
        // rabbit starts on the tilted surface.
        Vector3 top = slope.transform.TransformPoint(new Vector3(0.0f, 5.0f, 0.0f));
        Enemy rabbit = Provoke(Place(kEnemyRabbit, top.x, top.z, top.y));
        Loop.Run(10);
        // An up vector tilted 20 degrees has a horizontal part of sin 20° ≈ 0.34, so the check
        // asks for about a third of that tilt toward z.
        Assert.True(rabbit.transform.up.z > 0.1f);
    }

    [Fact]
    public void AttackerInRangeHitsThePlayerTwiceAClip()
    {
        Hunt();
        Enemy wolf = Provoke(Place(kEnemyWolf, 4.0f, 0.0f));
        Loop.Run(2);
        Assert.True(wolf.animation.IsPlaying("attack") && wolf.attackSource.isPlaying);
        Loop.Run(58);
        // Health drops by one damageValue while hitsTaken counts two, so damage and hits taken are
        // tallied separately.
        Assert.Equal(100 - wolf.damageValue, scene.gameController.playerHealth);
        Assert.Equal(2, scene.player.GetComponent<KTPlayer>().hitsTaken);
        // forward.x above 0.5 means the player has turned more than 60 degrees toward the wolf on
        // +x.
        Assert.True(scene.player.transform.forward.x > 0.5f);
    }

    [Fact]
    public void HitsBleedAndTheKillPaysWithOrWithoutADeathClip()
    {
        Hunt();
        Enemy bear = Place(kEnemyBear, 0.0f, 20.0f);
        bear.ApplyDamage(100);
        // 100 damage leaving 50 shows the bear started at 150, the value that 428 checks after
        // reuse.
        Assert.Equal(50, bear.energyBar.valueCurrent);
        Assert.True(bear.bloodEffect.activeSelf);
        Loop.Run(51);
        Assert.False(bear.bloodEffect.activeSelf);
        bear.ApplyDamage(50);
        Assert.True(bear.animation.IsPlaying("death") && bear.deathSource.isPlaying);
        Assert.False(bear.energyBar.gameObject.activeSelf);
        // Both the static Controller tallies and the scene's own gameController tallies record the
        // one kill and its payout.
        Assert.Equal((1, 100), (Controller.kills[0], Controller.currency));
        Assert.Equal((100, 1), (scene.gameController.score, scene.gameController.kills[0]));
        Enemy snake = Place(kEnemySnake, 5.0f, 20.0f);
        snake.ApplyDamage(40);
        // The snake is checked through its die effect and a trigger collider rather than a death
        // clip, and it is free again 13 steps later.
        Assert.True(snake.dieEffect.activeSelf && snake.collider.isTrigger);
        Loop.Run(13);
        Assert.True(snake.IsFree());
    }

    [Fact]
    public void RemovalCheckCalmsStraysAndKillsSilentlyPastTheTerrain()
    {
        Hunt();
        Enemy wolf = Provoke(Place(kEnemyWolf, 0.0f, -60.0f));
        Enemy rabbit = Provoke(Place(kEnemyRabbit, 0.0f, 101.0f));
        Enemy owl = Place(kEnemyOwl, 501.0f, 0.0f);
        Loop.Run(102);
        // The wolf, 60 out, is calm and can be provoked again after 102 steps, while the rabbit,
        // 101 out, still needs up to 150 more.
        Assert.True(wolf.IsSafe && wolf.CanProvoke());
        Assert.False(rabbit.IsSafe);
        Loop.Run(150);
        Assert.True(rabbit.IsSafe && rabbit.CanProvoke());
        // For the owl past 500 on x, the test checks only that its tag went back to Untagged and
        // that no death sound plays.
        Assert.True(owl.CompareTag("Untagged") && !owl.deathSource.isPlaying);
    }

    [Fact]
    public void DeadAnimalOutOfViewIsReusedAndAnExtraOneLeavesThePool()
    {
        Hunt(Constants.ExtraType.kExtraFoxMate);
        Enemy bear = Place(kEnemyBear, 0.0f, 20.0f);
        bear.ApplyDamage(150);
        Body(bear).SendMessage("OnBecameInvisible");
        Assert.True(bear.IsFree() && !bear.gameObject.activeSelf);
        // The freed bear is the same instance handed out again, with its health bar refilled to
        // 150.
        Assert.Same(bear, Place(kEnemyBear, 0.0f, 20.0f));
        Assert.Equal(150, bear.energyBar.valueCurrent);
        Enemy fox = Place(kEnemyFox, 0.0f, 30.0f);
        fox.ApplyDamage(60);
        Body(fox).SendMessage("OnBecameInvisible");
        Assert.False(fox);
        // 36 pooled animals minus the destroyed fox.
        Assert.Equal(35, Pool().Length);
        Assert.True(scene.gameController.extraTaken);
    }

    [Fact]
    public void AnimalHalfASecondInTheAirIsPushedDownToTheGround()
    {
        Hunt();
        Enemy bear = Place(kEnemyBear, 0.0f, 20.0f);
        Loop.Run(1);
        bear.transform.position = new Vector3(0.0f, 3.0f, 20.0f);
        Loop.Run(20);
        // Twenty steps after the lift it has not moved, and 15 more bring it to the ground within
        // three decimals.
        Assert.Equal(3.0f, bear.transform.position.y);
        Loop.Run(15);
        Assert.Equal(0.0f, bear.transform.position.y, 3);
        // Landing set it grounded, so a second lift waits another half second.
        bear.transform.position = new Vector3(0.0f, 3.0f, 20.0f);
        Loop.Run(20);
        Assert.Equal(3.0f, bear.transform.position.y);
    }

    [Fact]
    public void NoGroupsAfterStopGeneration()
    {
        Hunt();
        int placed = InPlay().Length;
        scene.generator.StopGeneration();
        Loop.Run(600);
        Assert.Equal(placed, InPlay().Length);
    }

    [Fact]
    public void BarTurnsRedAt35AndOnlyTheKillingHitPays()
    {
        Hunt();
        Enemy wolf = Place(kEnemyWolf, 0.0f, 20.0f);
        EnergyBarToolkit.FilledRenderer3D bar = wolf.energyBar.GetComponent<EnergyBarToolkit.FilledRenderer3D>();
        wolf.ApplyDamage(44);
        Assert.Equal(Color.green, bar.textureBarColor);
        wolf.ApplyDamage(1);
        Assert.Equal(Color.red, bar.textureBarColor);
        // Of the last two hits, the assertion shows one kill and a single payout of 60, so damage
        // past the kill adds nothing.
        wolf.ApplyDamage(35);
        wolf.ApplyDamage(35);
        Assert.Equal((1, 60), (Controller.kills[2], Controller.currency));
    }

    [Fact]
    public void RemoveAndBecomeSafeLeaveLiveIdleAndDeadAnimalsAlone()
    {
        Hunt();
        Enemy bear = Place(kEnemyBear, 0.0f, 20.0f);
        Body(bear).SendMessage("OnBecameInvisible");
        // An idle, living animal is not freed by becoming invisible.
        Assert.True(bear.gameObject.activeSelf && bear.CanProvoke());
        bear.IsSafe = false;
        bear.BecomeSafe();
        // BecomeSafe leaves an animal that was never provoked unsafe.
        Assert.False(bear.IsSafe);
        bear.ApplyDamage(150);
        bear.BecomeSafe();
        Assert.True(bear.animation.IsPlaying("death") && !bear.CanProvoke());
    }

    [Fact]
    public void AttackerGivesUpOnlyPastTwiceItsRange()
    {
        Hunt();
        Enemy wolf = Provoke(Place(kEnemyWolf, 4.0f, 0.0f));
        Loop.Run(2);
        wolf.transform.position = new Vector3(19.5f, 0.0f, 0.0f);
        Loop.Run(1);
        // At 19.5 the wolf still attacks, while at 20.5 it gives up, so the cut-off lies between
        // them.
        Assert.True(wolf.animation.IsPlaying("attack"));
        wolf.transform.position = new Vector3(20.5f, 0.0f, 0.0f);
        Loop.Run(1);
        Assert.True(wolf.CanProvoke());
        // A damage tick out of range calms it too, and once provoked again it runs on.
        Provoke(wolf).transform.position = new Vector3(4.0f, 0.0f, 0.0f);
        Loop.Run(2);
        wolf.transform.position = new Vector3(15.0f, 0.0f, 0.0f);
        Loop.Run(25);
        Assert.True(wolf.CanProvoke());
        Provoke(wolf);
        Loop.Run(25);
        Assert.False(wolf.CanProvoke());
    }

    [Fact]
    public void BattleSwitchPoolsTheRightPrefabForEachBattleAnimal()
    {
        foreach (Constants.EnemyType type in new[] { kEnemyBear, kEnemyWolf, kEnemyOwl, kEnemyFox, kEnemyPuma, kEnemySheepDog })
        {
            Controller.battleType = type;
            Hunt(battle: true);
            Assert.All(Pool(), e => Assert.Equal(type, e.Type));
        }
    }

    [Fact]
    public void HuntWithoutKillsStopsPlacingAtTheMaximumAndNeverFreezes()
    {
        // With seed 2 a group is larger than the animals left free; the search must give up at once,
        // and an animal that comes back frees its place in the count and is placed again.
        Hunt(seed: 2);
        // Running on a pool thread with a 30-second Wait turns a hang in the placement search into
        // a failed assertion.
        Assert.True(Task.Run(() => Loop.Run(100 * 50)).Wait(30000));
        Enemy[] placed = InPlay();
        placed[0].ApplyDamage(1000);
        Body(placed[0]).SendMessage("OnBecameInvisible");
        Assert.True(Task.Run(() => Loop.Run(30 * 50)).Wait(30000));
        // An equal count means the freed animal's place was filled again while the total stayed at
        // the maximum.
        Assert.Equal(placed.Length, InPlay().Length);
    }
}
