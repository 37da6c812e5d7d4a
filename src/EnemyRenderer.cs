/*
 * When this renderer leaves every camera's view, asks the linked Enemy to remove itself.
 */
using UnityEngine;

public class EnemyRenderer : MonoBehaviour
{
    public Enemy parent;
    private void OnBecameInvisible()
    {
        parent.Remove();
    }
}
