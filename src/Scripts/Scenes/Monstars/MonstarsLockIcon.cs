/*
 * Shows the unlock level number on a monstar lock icon.
 */
using TMPro;
using UnityEngine;

public class MonstarsLockIcon : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _levelLabel; 
    public void Init(int monstarLevel)
    {
        _levelLabel.text = monstarLevel.ToString();
    }
}
