/*
 * Gives a loaded moshling physics and pointer handling: Init adds a Rigidbody2D and BoxCollider2D
 * to the view's object, explicit StartDragging and HandleDragging calls move it with the pointer,
 * and Unity's mouse callbacks turn the last drag movement into a fling on release. Floating
 * moshlings get no gravity and are placed under an animated container.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class MoshlingDragController : MonoBehaviour
{
    private Rigidbody2D _rigidbody;
    private BoxCollider2D _collider;
    private bool _isMoshlingGettingDragged;
    private Vector3 _previousMousePosition;
    private Vector3 _force;
    private Vector3 _dragOffset;
    /// <summary>
    /// Kept separately so a body created later picks up the last requested state.
    /// </summary>
    private bool _rigidBodySimulated = true;

    public BoxCollider2D Getcollider()
    {
        return _collider;
    }

    public void Init(MoshlingView moshlingView, MoshlingModel moshlingModel, RuntimeAnimatorController flyingAnimation)
    {
        _isMoshlingGettingDragged = false;

        CreateRigidBody(moshlingView, moshlingModel, flyingAnimation);
        _collider = moshlingView.gameObject.AddComponent<BoxCollider2D>();
        _collider.offset = new Vector2(0f, 0f);
    }

    private void CreateRigidBody(MoshlingView moshlingView, MoshlingModel moshlingModel, RuntimeAnimatorController flyingAnimation)
    {
        _rigidbody = moshlingView.gameObject.AddComponent<Rigidbody2D>();
        _rigidbody.freezeRotation = true;
        _rigidbody.simulated = _rigidBodySimulated;
        if (!moshlingModel.moshlingInfo.floating)
        {
            _rigidbody.gravityScale = 3f;
        }
        else
        {
            // The body is moved under a new container driven by the flying animation, so the
            // animation moves the container while physics moves the moshling inside it.
            GameObject parentFlyingContainer = new GameObject();
            parentFlyingContainer.transform.SetParent(transform.parent.transform, false);
            transform.parent.transform.SetY(0f);
            Animator parentAnimator = parentFlyingContainer.AddComponent<Animator>();
            parentAnimator.runtimeAnimatorController = flyingAnimation;
            _rigidbody.transform.SetParent(parentFlyingContainer.transform, false);
            _rigidbody.gravityScale = 0f;
            _rigidbody.drag = 1f;
        }
    }

    public void StartDragging()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Keeps the grabbed point under the pointer: at position (2,1) with the pointer at
        // (1.5,0.5) the offset is (0.5,0.5).
        _dragOffset = transform.position - mousePos;

        _isMoshlingGettingDragged = true;
    }

    public void HandleDragging()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition) + _dragOffset;
        mousePos.z = transform.position.z;
        transform.position = mousePos;
    }

    private void OnMouseDown()
    {
        if (_rigidbody == null) _rigidbody = GetComponent<Rigidbody2D>();
        _previousMousePosition = Input.mousePosition;
    }

    private void OnMouseDrag()
    {
        if (_rigidbody != null)
        {
            // Screen-space pixel change since the previous drag frame, so only the last movement
            // counts for the fling.
            _force = Input.mousePosition - _previousMousePosition;
            _previousMousePosition = Input.mousePosition;
        }
    }

    private void OnMouseUp()
    {
        if (_rigidbody != null)
        {
            // E.g. a last drag step of 12 pixels to the right pushes with (120,0).
            _rigidbody.AddForce(_force * 10f);
        }
        else
        {
            if (transform.position.y < 0f)
            {
                transform.DOMoveY(0f, 0.2f);
            }
        }

        _isMoshlingGettingDragged = false;
    }

    public bool IsDragged()
    {
        return _isMoshlingGettingDragged;
    }

    public void ToggleRigidBodySimulated(bool isSimulated)
    {
        _rigidBodySimulated = isSimulated;
        if (_rigidbody != null) {
            _rigidbody.simulated = _rigidBodySimulated;
        }
    }
}
