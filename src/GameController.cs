using UnityEngine;

/// <summary>
/// The one controller of a hunt: starts the generator, keeps the player's health and the hunt's
/// tally, and names each animal type.
/// </summary>
public class GameController : MonoBehaviour
{
    private static GameController sharedController;

    public GameObject player;
    public EnemyGenerator enemyGenerator;
    public Constants.ExtraType extra;
    public float maxTerrainXPos;
    public float maxTerrainZPos;
    public int playerHealth = 100;
    //This hunt's tally
    public int score;
    public int[] kills = new int[9];
    public bool extraTaken;

    private void Awake()
    {
        // Set here, before any Start, since Enemy.Reset reads it while the generator pools.
        sharedController = this;
    }
    private void Start()
    {
        enemyGenerator.Init(extra);
    }

    //FUNCTIONS
    public static GameController SharedController()
    {
        return sharedController;
    }
    public void ApplyPlayerDamage(int damage)
    {
        playerHealth -= damage;
    }
    public string GetEnemyTag(Constants.EnemyType type)
    {
        // "kEnemyBear" gives "EnemyBear".
        return type.ToString().Substring(1);
    }
    public int GetEnemyTypeNumber(Constants.EnemyType type)
    {
        return (int)type - 1;
    }
    public void UpdateData(int reward, Constants.EnemyType type, Constants.ExtraType extraType)
    {
        score += reward;
        kills[GetEnemyTypeNumber(type)]++;
        if (extraType != Constants.ExtraType.kExtraNone && extraType == extra)
        {
            extraTaken = true;
        }
    }
    public void ReduceEnemies(Enemy enemy)
    {
        enemyGenerator.ReduceEnemies(enemy);
    }

    //PROPERTIES
    public bool CanInteract
    {
        get { return playerHealth > 0; }
    }
}
