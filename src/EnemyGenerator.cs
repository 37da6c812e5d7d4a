/*
 * Keeps a pool of pre-made enemies and places them around the player. Init sums the per-type
 * maximums into maxEnemies and instantiates the pool, or builds a single-type pool for battles. It
 * places a first, closer batch and, outside battles, repeats placement every 10 seconds. Placement
 * rolls a weighted random type, takes a Free enemy of that type from enemyList, positions it
 * relative to the player and calls its Init. ReduceEnemies lowers totalEnemies and resets regular
 * enemies back into the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyGenerator : MonoBehaviour
{
    /// <summary>
    /// Parent of all pooled instances.
    /// </summary>
    public Transform enemyPool;
    /// <summary>
    /// Prefabs by index, as paired in GenerateAllEnemies: 0 bear, 1 snake, 2 wolf, 3 owl, 4 fox, 5
    /// rabbit, 6 puma, 7 sheep dog, 8 chicken.
    /// </summary>
    public Enemy[] enemies;
    /// <summary>
    /// Replaces the fox prefab when Init receives the fox-mate extra.
    /// </summary>
    public Enemy foxMate;

    /// <summary>
    /// Base distance from the player; GetAddValue adds random spread to it.
    /// </summary>
    public float placementDifference;

    public int maxBear;
    public int maxSnake;
    public int maxWolf;
    public int maxOwl;
    public int maxFox;
    public int maxRabbit;
    public int maxPuma;
    public int maxSheepDog;
    public int maxChicken;

    /// <summary>
    /// Sum of the per-type maximums; it caps totalEnemies and sets the roll range in
    /// GetEnemyTypeToAdd.
    /// </summary>
    private int maxEnemies;
    /// <summary>
    /// Enemies placed and not yet reduced.
    /// </summary>
    private int totalEnemies;
    /// <summary>
    /// Shared search budget: GetEnemyToAdd resets it and GetEnemyTypeToAdd grows it.
    /// </summary>
    private float searchTime;

    private List<Enemy> enemyList;

	private void Start()
	{
	}
    private void OnDestroy()
    {
        StopGeneration();
    }
    private void GenerateAllEnemies()
    {
        GenerateEnemies(0, maxBear);
        GenerateEnemies(1, maxSnake);
        GenerateEnemies(2, maxWolf);
        GenerateEnemies(3, maxOwl);
        GenerateEnemies(4, maxFox);
        GenerateEnemies(5, maxRabbit);
        GenerateEnemies(6, maxPuma);
        GenerateEnemies(7, maxSheepDog);
        GenerateEnemies(8, maxChicken);
    }
    private void GenerateEnemies(int index, int maxCount)
    {
        for (int i = 0; i < maxCount; i++)
        {
            Enemy enemy = Instantiate(enemies[index]) as Enemy;
            // Reset deactivates the enemy and marks it Free, so GetEnemyToAdd can pick it.
            enemy.Reset();
            enemy.gameObject.SetActive(false);
            enemyList.Add(enemy);
            enemy.transform.parent = enemyPool;
            // Each instance is shrunk to half the prefab scale.
            enemy.transform.localScale *= 0.5f;
        }
    }
    private Enemy GetEnemyToAdd()
    {
        // Rolls a type and falls back to other rolled types until a free pooled enemy matches, or
        // returns null once no type is found within the search's budget.
        Enemy enemyToAdd = null;
        searchTime = 0.0f;
        Constants.EnemyType type = GetEnemyTypeToAdd(Constants.EnemyType.kEnemyNone);
        bool keepSearching = true;
        do
        {
            // Linear scan in which the first Free enemy of the rolled type wins.
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (enemyList[i].IsFree() && enemyList[i].Type == type)
                {
                    enemyToAdd = enemyList[i];
                    break;
                }
            }
            if (enemyToAdd != null)
            {
                keepSearching = false;
            }
            else
            {
                // Passing the failed type forces a different type on the next roll.
                type = GetEnemyTypeToAdd(type);
                if(type == Constants.EnemyType.kEnemyNone)
                {
                    enemyToAdd = null;
                    keepSearching = false;
                }
            }
        }
        while (keepSearching);
        return enemyToAdd;
    }
    private Constants.EnemyType GetEnemyTypeToAdd(Constants.EnemyType oldType)
    {
        Constants.EnemyType type = Constants.EnemyType.kEnemyNone;
        do
        {
            // The roll n runs from 1 to maxEnemies. Ties at shared bounds go to the earlier
            // branch: n 1–2 bear, 3–8 snake, 9–10 wolf, 11–14 fox, 15–22 rabbit, 23–26 puma, 27–28
            // owl, 29–32 chicken, 33–36 sheep dog, and above 36 bear. With maxEnemies 20, only
            // bear, snake, wolf, fox and rabbit are ever rolled.
            int n = Random.Range(0, maxEnemies) + 1;
            type = Constants.EnemyType.kEnemyBear;
            if (n <= 2)
            {
                type = Constants.EnemyType.kEnemyBear;
            }
            else if (n <= 8 && n >= 2)
            {
                type = Constants.EnemyType.kEnemySnake;
            }
            else if (n <= 10 && n >= 8)
            {
                type = Constants.EnemyType.kEnemyWolf;
            }
            else if (n <= 14 && n >= 10)
            {
                type = Constants.EnemyType.kEnemyFox;
            }
            else if (n <= 22 && n >= 14)
            {
                type = Constants.EnemyType.kEnemyRabbit;
            }
            else if (n <= 26 && n >= 22)
            {
                type = Constants.EnemyType.kEnemyPuma;
            }
            else if (n <= 28 && n >= 26)
            {
                type = Constants.EnemyType.kEnemyOwl;
            }
            else if (n <= 32 && n >= 28)
            {
                type = Constants.EnemyType.kEnemyChicken;
            }
            else if (n <= 36 && n >= 32)
            {
                type = Constants.EnemyType.kEnemySheepDog;
            }
            // The roll repeats until it differs from oldType; the whole search of one GetEnemyToAdd
            // gives up after about 0.24 s of frame time. Time.deltaTime does not grow inside the
            // loop, so the limit is a count of tries.
            searchTime += Time.deltaTime;
            // At 60 fps each roll adds about 0.0167, so the search ends on about the 15th roll.
            if (searchTime > 0.24f)
            {
                type = Constants.EnemyType.kEnemyNone;
                break;
            }
        }
        while (type == oldType);
        return type;
    }
    private void PlaceRegularEnemies()
    {
        PlaceEnemies(false);
    }
    //Places the enemies in the map
    private void PlaceEnemies(bool areInitialOnes, int maxEnemiesToPlace = -1)
    {
        // Nothing is placed once totalEnemies reaches maxEnemies.
        if (totalEnemies < maxEnemies)
        {
            int addUnit = 0;
            if(maxEnemiesToPlace == -1)
            {
                // Random.Range with ints excludes the upper bound, so regular batches hold 3 to 5
                // enemies.
                addUnit = Random.Range(2, 5) + 1;
            }
            else
            {
                addUnit = maxEnemiesToPlace;
            }
            Vector3[] dir = new Vector3[addUnit];
            Vector2[] additionValue = new Vector2[addUnit];
            // The first three spots are directly behind, left and right of the player. The fourth
            // and fifth go right and left again, shifted by random world X/Z offsets that both
            // have a negative Z.
            dir[0] = -Vector3.forward;
            dir[1] = -Vector3.right;
            dir[2] = Vector3.right;
            additionValue[0] = Vector2.zero;
            additionValue[1] = Vector2.zero;
            additionValue[2] = Vector2.zero;
            if (addUnit > 3)
            {
                dir[3] = Vector3.right;
                Vector2 offset = GetXAndZRandomAddValues(areInitialOnes);
                additionValue[3] = new Vector2(offset.x, -offset.y);
            }
            if (addUnit > 4)
            {
                dir[4] = -Vector3.right;
                Vector2 offset = GetXAndZRandomAddValues(areInitialOnes);
                additionValue[4] = new Vector2(-offset.x, -offset.y);
            }
            for (int m = 0; m < addUnit; m++)
            {
                // In battles the m-th pooled enemy is placed directly, since the pool holds only
                // the battle type; otherwise one is drawn by GetEnemyToAdd.
                if (Controller.GetGameType() == Constants.GameType.kGameTypeBattles)
                {
                    AddEnemy(dir[m], areInitialOnes, additionValue[m], enemyList[m]);
                }
                else
                {
                    AddEnemy(dir[m], areInitialOnes, additionValue[m], null);
                }
            }
        }
    }
    //Determines how far the enemy is placed from the player
    private float GetAddValue(bool areInitialOnes)
    {
        // With placementDifference 40, regular placements land 50 to 69 units out and initial ones
        // 21 to 59, closer on average.
        float distance = placementDifference;
        distance += Random.Range(10, 30);
        if (areInitialOnes)
        {
            distance -= Random.Range(10, 30);
        }
        return distance;
    }
    private Vector2 GetXAndZRandomAddValues(bool areInitialOnes)
    {
        // Offsets range from 30 to 69; initial ones subtract 30 to 49, giving -19 to 39.
        int nRandX = Random.Range(30, 70);
        int nRandZ = Random.Range(30, 70);
        if (areInitialOnes)
        {
            nRandX -= Random.Range(30, 50);
            nRandZ -= Random.Range(30, 50);
        }
        return new Vector2(nRandX, nRandZ);
    }
    //Adds the enemy
    private void AddEnemy(Vector3 dir, bool areInitialOnes, Vector2 addVector, Enemy enemy)
    {
        // A supplied enemy skips the pool search; a null search result places nothing and leaves
        // totalEnemies unchanged.
        if (enemy == null)
        {
            enemy = GetEnemyToAdd();
        }
        if (enemy != null)
        {
            // dir times the distance is a point in the player's local space, so "behind" follows
            // the player's facing; the height is then taken from the player rather than the
            // terrain.
            Vector3 placementVector = GameController.SharedController().player.transform.TransformPoint(dir * GetAddValue(areInitialOnes));
            placementVector.x += addVector.x;
            placementVector.z += addVector.y;
            placementVector.y = GameController.SharedController().player.transform.position.y;
            enemy.gameObject.SetActive(true);
            enemy.transform.position = placementVector;
            enemy.Init();
            totalEnemies++;
        }
    }

    //FUNCTIONS
    public void Init(Constants.ExtraType extra)
    {
        // transform.root has no parent, so this moves the pool to the top level of the scene.
        enemyPool.parent = transform.root.parent;
        maxEnemies = maxBear + maxSnake + maxWolf + maxOwl + maxFox + maxRabbit + maxPuma +
            maxSheepDog + maxChicken;
        totalEnemies = 0;
        enemyList = new List<Enemy>();
        if (Controller.GetGameType() != Constants.GameType.kGameTypeBattles)
        {
            if (extra == Constants.ExtraType.kExtraFoxMate)
            {
                // Swapping the prefab before the pool is built makes every pooled fox the mate.
                enemies[4] = foxMate;
            }
            GenerateAllEnemies();
            PlaceEnemies(true);
            // Later batches come every 10 s, the first of them 10 s after Init.
            InvokeRepeating("PlaceRegularEnemies", 10.0f, 10.0f);
        }
        else
        {
            // Battle enemies are placed 20 units closer.
            placementDifference -= 20;
            Constants.EnemyType type = Controller.GetBattleType();
            int index = 0;
            // Maps battle types to prefab indices; any unlisted type keeps index 0, the bear
            // prefab.
            switch(type)
            {
                case Constants.EnemyType.kEnemyOwl:
                    index = 3;
                    break;
                case Constants.EnemyType.kEnemyPuma:
                    index = 6;
                    break;
                case Constants.EnemyType.kEnemyFox:
                    index = 4;
                    break;
                case Constants.EnemyType.kEnemySheepDog:
                    index = 7;
                    break;
                case Constants.EnemyType.kEnemyBear:
                    index = 0;
                    break;
                case Constants.EnemyType.kEnemyWolf:
                    index = 2;
                    break;
            }
            // The pool holds exactly battleEnemyCount enemies of one type, and all of them are
            // placed at once.
            GenerateEnemies(index, Controller.battleEnemyCount);
            PlaceEnemies(true, Controller.battleEnemyCount);
        }
    }
    public void ReduceEnemies(Enemy enemy)
    {
        // Regular enemies go back to the pool via Reset; enemies with an extra are dropped from
        // enemyList and passed to Destroy, so they are not reused.
        totalEnemies--;
        if (enemy.extra == Constants.ExtraType.kExtraNone)
        {
            enemy.Reset();
        }
        else
        {
            if(enemyList.Contains(enemy))
            {
                enemyList.Remove(enemy);
                Destroy(enemy);
            }
        }
    }
    public void StopGeneration()
    {
        // Stops the repeating batch placement.
        this.CancelInvoke();
    }
}
