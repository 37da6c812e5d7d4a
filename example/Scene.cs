/*
 * Builds the objects the program runs on: a terrain slab, the player with KTPlayer, an empty
 * EnemyPool transform, and one GameController object that carries both EnemyGenerator and
 * GameController. The generator gets one inactive prefab for each row of the animals table, in row
 * order, plus a fox-mate prefab made from the fox row. Build only creates and wires these objects.
 * GameController.Start, which calls enemyGenerator.Init, runs on the first Loop.Run frame, so
 * every field set here must be in place by then.
 */
using UnityEngine;
using static Constants.EnemyType;

/// <summary>
/// Builds what Unity would load from the scene file and the prefabs: the terrain, the player, the
/// enemy pool, and GameController with EnemyGenerator, the nine animal prefabs and the fox mate.
/// </summary>
public class Scene
{
    // One row an animal, in the generator's prefab order: type, attacks, small, box size, speed,
    // health, reward, damage, and whether it has a death clip (the rest show a die effect).
    private static readonly (Constants.EnemyType type, bool canAttack, bool isSmall, Vector3 size, int speed,
        int health, int reward, int damage, bool deathClip)[] animals =
    {
        (kEnemyBear, true, false, new Vector3(2.0f, 2.0f, 3.0f), 300, 150, 100, 8, true),
        (kEnemySnake, true, true, new Vector3(0.4f, 0.4f, 2.0f), 250, 40, 30, 4, false),
        (kEnemyWolf, true, false, new Vector3(1.0f, 1.2f, 2.0f), 400, 80, 60, 6, true),
        (kEnemyOwl, false, true, new Vector3(0.6f, 0.8f, 0.6f), 300, 40, 40, 0, false),
        (kEnemyFox, false, false, new Vector3(0.8f, 0.8f, 1.5f), 350, 60, 50, 0, true),
        (kEnemyRabbit, false, true, new Vector3(0.5f, 0.6f, 0.8f), 400, 30, 20, 0, false),
        (kEnemyPuma, true, false, new Vector3(1.2f, 1.2f, 2.2f), 450, 100, 80, 6, true),
        (kEnemySheepDog, true, false, new Vector3(1.0f, 1.0f, 1.6f), 400, 80, 60, 4, true),
        (kEnemyChicken, false, true, new Vector3(0.5f, 0.6f, 0.5f), 250, 20, 10, 0, false)
    };

    public GameObject player;
    public Transform pool;
    public GameController gameController;
    public EnemyGenerator generator;

    public static Scene Build(Constants.ExtraType extra)
    {
        Scene scene = new Scene();
        GameObject terrain = new GameObject("Terrain");
        terrain.tag = "Terrain";
        // Box centres the 10-high box at y 5, so it would span y 0 to 10. Moving the centre to y
        // -5 makes it span -10 to 0, which puts its top face, the ground, at y 0.
        Box(terrain, new Vector3(1000.0f, 10.0f, 1000.0f)).center = new Vector3(0.0f, -5.0f, 0.0f);
        scene.player = new GameObject("Player");
        scene.player.tag = "Player";
        scene.player.AddComponent<KTPlayer>();
        Box(scene.player, new Vector3(1.0f, 2.0f, 1.0f));
        scene.pool = new GameObject("EnemyPool").transform;

        GameObject game = new GameObject("GameController");
        EnemyGenerator generator = game.AddComponent<EnemyGenerator>();
        generator.enemyPool = scene.pool;
        generator.placementDifference = 40.0f;
        generator.maxBear = 2;
        generator.maxSnake = 6;
        generator.maxWolf = 2;
        generator.maxOwl = 2;
        generator.maxFox = 4;
        generator.maxRabbit = 8;
        generator.maxPuma = 4;
        generator.maxSheepDog = 4;
        generator.maxChicken = 4;
        // Array index i holds row i, so a type's index is its EnemyType value minus one. This
        // matches GameController.GetEnemyTypeNumber: kEnemyBear, value 1, is at index 0.
        generator.enemies = new Enemy[animals.Length];
        for (int i = 0; i < animals.Length; i++)
        {
            generator.enemies[i] = Prefab(i, Constants.ExtraType.kExtraNone);
        }
        // Row 4 is the fox; the same stats with kExtraFoxMate make a separate prefab named
        // FoxMate.
        generator.foxMate = Prefab(4, Constants.ExtraType.kExtraFoxMate);
        scene.generator = generator;

        scene.gameController = game.AddComponent<GameController>();
        scene.gameController.player = scene.player;
        scene.gameController.enemyGenerator = generator;
        scene.gameController.extra = extra;
        scene.gameController.maxTerrainXPos = 500.0f;
        scene.gameController.maxTerrainZPos = 500.0f;
        return scene;
    }

    // A prefab stays inactive: it is not in the scene.
    private static Enemy Prefab(int row, Constants.ExtraType extra)
    {
        var a = animals[row];
        // Substring(6) drops the "kEnemy" prefix, so kEnemyBear gives "Bear" and the fox-mate
        // prefab gives "FoxMate".
        GameObject root = new GameObject(a.type.ToString().Substring(6) + (extra == Constants.ExtraType.kExtraNone ? "" : "Mate"));
        // The root is deactivated before anything is added to it, so its colliders stay out of
        // Physics casts and out of the loop's solids, which take only active objects.
        root.SetActive(false);
        Animation animation = root.AddComponent<Animation>();
        // Rows without a death clip get no "death" state, so the deathAnimName set below finds
        // nothing for them: the Animation indexer gives null, and CrossFade ignores the name.
        foreach (string clip in a.deathClip ? new[] { "idle", "run", "attack", "death" } : new[] { "idle", "run", "attack" })
        {
            animation.AddClip(new AnimationClip { length = 1.0f }, clip);
        }
        Box(root, a.size);
        root.AddComponent<Rigidbody>();

        Enemy enemy = root.AddComponent<Enemy>();
        enemy.idleAnimName = "idle";
        enemy.runningAnimName = "run";
        enemy.attackAnimName = "attack";
        enemy.deathAnimName = "death";
        enemy.type = a.type;
        enemy.extra = extra;
        enemy.canAttack = a.canAttack;
        enemy.isSmall = a.isSmall;
        enemy.speed = a.speed;
        enemy.runAnimSpeed = 1.5f;
        enemy.maxHealth = a.health;
        enemy.rewardValue = a.reward;
        enemy.damageValue = a.damage;
        enemy.deathSource = root.AddComponent<AudioSource>();
        enemy.attackSource = root.AddComponent<AudioSource>();
        // The point sits at half the box height and 1.5 units past the front face; for the bear's
        // (2, 2, 3) box that is (0, 1, 3).
        enemy.lineCastEnd = Child(root, "LineCastEnd", new Vector3(0.0f, a.size.y / 2.0f, a.size.z / 2.0f + 1.5f)).transform;
        GameObject bar = Child(root, "EnergyBar", new Vector3(0.0f, a.size.y + 0.5f, 0.0f));
        enemy.energyBar = bar.AddComponent<EnergyBar>();
        bar.AddComponent<EnergyBarToolkit.FilledRenderer3D>();
        enemy.bloodEffect = Child(root, "Blood", Vector3.zero);
        enemy.bloodEffect.SetActive(false);
        enemy.dieEffect = Child(root, "DieEffect", Vector3.zero);
        enemy.dieEffect.SetActive(false);
        GameObject body = Child(root, "Body", Vector3.zero);
        body.AddComponent<Renderer>();
        // Program sends OnBecameInvisible to this child, not to the root, a second after the
        // animal dies.
        body.AddComponent<EnemyRenderer>().parent = enemy;
        return enemy;
    }
    // A box collider standing on the object's origin.
    private static Collider Box(GameObject owner, Vector3 size)
    {
        // Raising the centre by half the height puts the bottom of the box on the owner's origin,
        // so the player's 2-high box spans y 0 to 2.
        Collider box = owner.AddComponent<Collider>();
        box.size = size;
        box.center = new Vector3(0.0f, size.y / 2.0f, 0.0f);
        return box;
    }
    private static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        GameObject child = new GameObject(name);
        // The parent setter keeps the world position, so localPosition must be set afterwards to
        // place the child relative to its parent.
        child.transform.parent = parent.transform;
        child.transform.localPosition = position;
        return child;
    }
}
