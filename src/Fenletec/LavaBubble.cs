/*
 * A decorative bubble that starts its animation at a set point and can move itself to a random
 * spot inside a configured rectangle.
 */
using UnityEngine;

namespace Fenletec
{
    public class LavaBubble : MonoBehaviour
    {
        [SerializeField]
        Animator animator;
        [SerializeField]
        float minX;
        [SerializeField]
        float maxX;
        [SerializeField]
        float minY;
        [SerializeField]
        float maxY;
        [SerializeField]
        float offset = 0;
        

        void Start()
        {
            // offset is a normalized time, so bubbles with different offsets play out of phase.
            animator.Play("LavaBubbleAnimation", 0, offset);
        }

        void FixedUpdate()
        {
            
        }

        public void JumpToRandomPosition() {
            // Each axis is drawn independently within its range, and z is fixed at 1.
            transform.position = new Vector3(Random.Range(minX, maxX), Random.Range(minY, maxY), 1);
        }
    }
}
