/*
 * Moves the wizard moshling between idle and spell-casting animations, exposes the world position
 * of its staff target, and looks up its MoshlingInfo using the fixed id held in BIGBADBILL_ID.
 * Init must supply the MoshlingView before either animation method is called.
 */
using UnityEngine;

public class WizardView : MonoBehaviour
{
    private const int BIGBADBILL_ID = 89;

    [SerializeField]
    private GameObject _wizardStaffTarget;

    private MoshlingView _moshlingView;

    public void Init(MoshlingView moshlingView)
    {
        _moshlingView = moshlingView;
    }

    public void SetIdelAnim()
    {
        _moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
    }

    public void SetMagicAnim()
    {
        // The magic pose uses the TAP animation.
        _moshlingView.ChangeAnimation(MoshlingAnimation.TAP);
    }

    public Vector3 GetStaffPosition()
    {
        return _wizardStaffTarget.transform.position;
    }

    public MoshlingInfo GetMoshlingInfo(MoshlingLibrary moshlingLibrary)
    {
        return moshlingLibrary.GetMoshlingInfo(BIGBADBILL_ID);
    }
}
