/*
 * Makes a moshling bounce: the treehouse floor's shared material gets 0.9 bounciness, the
 * moshling's gravity drops to 0.3 with 0.6 drag, and an upward impulse starts it off.
 */
using DG.Tweening;
using UnityEngine;

public class BouncyPotion : AbstractPotion
{
    private float _startingBounce = 0.2f;
    private BoxCollider2D _treehouseFloor;
    private PhysicsMaterial2D _floorMaterial;
    private Rigidbody2D _moshlingRigidbody;
    private float _startingGravityScale;

    protected override void ResetEffects(TweenCallback onComplete)
    {
        // Bounciness returns to the fixed 0.2 rather than a value read at apply time, and drag to
        // 0; because the material is shared, the change reaches every collider using it.
        _floorMaterial = _treehouseFloor.sharedMaterial;
        _floorMaterial.bounciness = _startingBounce;
        _treehouseFloor.sharedMaterial = _floorMaterial;

        _moshlingRigidbody.gravityScale = _startingGravityScale;
        _moshlingRigidbody.drag = 0;

        onComplete();
    }

    public override void ApplyEffects()
    {
        _treehouseFloor = GameObject.Find("TreehouseRoomContainer").GetComponent<TreehouseRoomController>()
            .GetTreehouseFloor();
        _floorMaterial = _treehouseFloor.sharedMaterial;
        _floorMaterial.bounciness = 0.9f;
        _treehouseFloor.sharedMaterial = _floorMaterial;

        _moshlingRigidbody = _wanderingMoshling.GetComponentInChildren<Rigidbody2D>();
        _startingGravityScale = _moshlingRigidbody.gravityScale;

        _moshlingRigidbody.gravityScale = 0.3f;
        _moshlingRigidbody.drag = 0.6f;

        _moshlingRigidbody.AddForce(new Vector2(0f, +5f), ForceMode2D.Impulse);
    }
}
