/// <summary>
/// The player's profile and the chosen game, kept in memory for the whole run.
/// </summary>
public class Controller
{
    public static Constants.GameType gameType = Constants.GameType.kGameTypeNormal;
    public static Constants.EnemyType battleType = Constants.EnemyType.kEnemyWolf;
    //A battle's group size, 3 to 5
    public static int battleEnemyCount = 3;
    public static int currency;
    //Kills by type number, in the generator's prefab order
    public static int[] kills = new int[9];

    public static void UpdateKills(int typeNumber, int count)
    {
        kills[typeNumber] += count;
    }
    public static void UpdateCurrency(int value)
    {
        currency += value;
    }
    public static Constants.GameType GetGameType()
    {
        return gameType;
    }
    public static Constants.EnemyType GetBattleType()
    {
        return battleType;
    }
}
