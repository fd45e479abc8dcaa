/*
 * Drives a talking animation by setting the animator's "talk" bool; the object starts hidden and
 * not talking.
 */
using UnityEngine;
using UnityEngine.UI;

public class BusterTalk : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Animator _animator = null;

    #endregion

    #region Initialize
    
    private void Awake()
    {
        StopTalkAnim();
        gameObject.SetActive(false);
    }
    
    #endregion

    #region Public Methods

    public void StartTalkAnim()
    {
        _animator.SetBool("talk", true);
    }

    public void StopTalkAnim()
    {
        _animator.SetBool("talk", false);
    }
    #endregion
}
