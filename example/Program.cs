using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: takes the game from its arguments (none, "foxmate" or "battle animal"), builds the
/// scene and runs the stand-in's loop for 150 s of game time. It plays the parts that the rest of
/// the game would: the player provokes animals that come near and shoots the nearest, and the
/// camera lets a dead animal's body go out of view a second after it died.
/// </summary>
public class Program
{
    public static void Main(string[] args)
    {
        Constants.ExtraType extra = Constants.ExtraType.kExtraNone;
        if (args.Length == 1 && args[0] == "foxmate")
        {
            extra = Constants.ExtraType.kExtraFoxMate;
        }
        else if (args.Length == 2 && args[0] == "battle")
        {
            Controller.gameType = Constants.GameType.kGameTypeBattles;
            Controller.battleType = Enum.Parse<Constants.EnemyType>("kEnemy" + args[1], true);
            Controller.battleEnemyCount = 5;
        }
        else if (args.Length > 0)
        {
            Console.WriteLine("usage: [foxmate | battle bear|wolf|owl|fox|puma|sheepdog]");
            return;
        }
        Scene scene = Scene.Build(extra);
        Dictionary<Enemy, float> deaths = new Dictionary<Enemy, float>();
        for (int frame = 1; frame <= 150 * 50; frame++)
        {
            Loop.Run(1);
            List<Enemy> inPlay = new List<Enemy>();
            foreach (Transform t in scene.pool)
            {
                Enemy e = t.GetComponent<Enemy>();
                if (e && t.gameObject.activeSelf)
                {
                    inPlay.Add(e);
                }
            }
            List<Enemy> alive = inPlay.Where(e => !e.CompareTag("Untagged")).ToList();
            deaths = inPlay.Except(alive).ToDictionary(e => e, e => deaths.GetValueOrDefault(e, Time.time));
            foreach (Enemy e in deaths.Keys.Where(e => Time.time - deaths[e] >= 1.0f).ToList())
            {
                e.GetComponentInChildren<EnemyRenderer>().gameObject.SendMessage("OnBecameInvisible");
            }
            if (frame % 25 == 0 && scene.gameController.CanInteract)
            {
                PlayerActs(scene.player.transform, alive);
            }
            if (frame % 50 == 0)
            {
                Func<string, int> playing = clip => alive.Count(e => e.animation.IsPlaying(clip));
                Console.WriteLine($"{Time.time,4:0}s  in play: idle {playing("idle")}, running {playing("run")}, " +
                    $"attacking {playing("attack")}, dead {inPlay.Count - alive.Count}  player health " +
                    $"{scene.gameController.playerHealth}  currency {Controller.currency}  kills {Controller.kills.Sum()}");
            }
        }
    }

    // Every half second: provokes the animals within 70 units and shoots the nearest one within 25.
    private static void PlayerActs(Transform player, List<Enemy> alive)
    {
        foreach (Enemy e in alive.Where(e => Vector3.Distance(e.transform.position, player.position) < 70.0f))
        {
            if (e.CanProvoke())
            {
                e.IsSafe = false;
                e.Provoked();
            }
        }
        Enemy target = alive.OrderBy(e => Vector3.Distance(e.transform.position, player.position)).FirstOrDefault();
        if (target && Vector3.Distance(target.transform.position, player.position) < 25.0f)
        {
            target.ApplyDamage(20);
        }
    }
}
