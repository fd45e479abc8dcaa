/*
 * Removes any Fireball that collides with this object; collisions with anything else have no
 * effect.
 */
using UnityEngine;

namespace Fenletec
{
    public class KillBoundry : MonoBehaviour
    {
        void OnCollisionEnter2D(Collision2D collision) {
            Fireball fireball = collision.gameObject.GetComponent<Fireball>();
            if (fireball != null) {
                Destroy(fireball.gameObject);
            }
        }
    }
}
