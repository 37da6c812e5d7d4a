using UnityEngine;

/// <summary>
/// The player: turns to face one attacker at a time and reacts to its hits.
/// </summary>
public class KTPlayer : MonoBehaviour
{
    public int hitsTaken;
    private Enemy lookTarget;

    //FUNCTIONS
    public bool MakeLookAt(Enemy enemy)
    {
        if (lookTarget && lookTarget != enemy)
        {
            return false;
        }
        lookTarget = enemy;
        Vector3 dir = enemy.transform.position - transform.position;
        dir.y = 0.0f;
        if (dir.magnitude > 0.0f)
        {
            transform.forward = dir;
        }
        return true;
    }
    public void StopLookAt(Enemy enemy)
    {
        if (lookTarget == enemy)
        {
            lookTarget = null;
        }
    }
    public bool CanTakeDamage()
    {
        return GameController.SharedController().CanInteract;
    }
    public void TakeDamage()
    {
        // The health itself goes through GameController.
        hitsTaken++;
    }
}
