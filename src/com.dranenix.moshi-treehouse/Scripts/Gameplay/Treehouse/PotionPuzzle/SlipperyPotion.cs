/*
 * Sets the room floor's friction to zero and pushes the wandering moshling right with an impulse
 * of 3 so it slides; ResetEffects sets the friction back to 0.4.
 */
using UnityEngine;
using DG.Tweening;

public class SlipperyPotion : AbstractPotion {
    private float _startingFriction = 0.4f;

    private BoxCollider2D _treehouseFloor;
    private PhysicsMaterial2D _floorMaterial;

    protected override void ResetEffects(TweenCallback onComplete) {
        _floorMaterial = _treehouseFloor.sharedMaterial;
        _floorMaterial.friction = _startingFriction;
        _treehouseFloor.sharedMaterial = _floorMaterial;
        onComplete();
    }

    public override void ApplyEffects() {
        // The floor is taken from the controller on the object named TreehouseRoomContainer;
        // ResetEffects reuses it, so ApplyEffects must run first.
        _treehouseFloor = GameObject.Find("TreehouseRoomContainer").GetComponent<TreehouseRoomController>().GetTreehouseFloor();
        _floorMaterial = _treehouseFloor.sharedMaterial;
        _floorMaterial.friction = 0f;
        _treehouseFloor.sharedMaterial = _floorMaterial;
        _wanderingMoshling.GetComponentInChildren<Rigidbody2D>().AddForce(new Vector2(3f, 0f), ForceMode2D.Impulse);
    }
}
