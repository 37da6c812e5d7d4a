/// <summary>
/// The enums that the game's scripts share.
/// </summary>
public class Constants
{
    public enum EnemyState
    {
        kEnemyFree,
        kEnemyIdle,
        kEnemyRunning,
        kEnemyChangingDirection,
        kEnemyAttacking,
        kEnemyDead
    }
    // kEnemyNone, then the animals in the generator's prefab order.
    public enum EnemyType
    {
        kEnemyNone,
        kEnemyBear,
        kEnemySnake,
        kEnemyWolf,
        kEnemyOwl,
        kEnemyFox,
        kEnemyRabbit,
        kEnemyPuma,
        kEnemySheepDog,
        kEnemyChicken
    }
    public enum ExtraType
    {
        kExtraNone,
        kExtraFoxMate
    }
    public enum GameType
    {
        kGameTypeNormal,
        kGameTypeBattles
    }
}
