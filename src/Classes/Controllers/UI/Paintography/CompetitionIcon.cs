using TMPro;
using UnityEngine;

/// <summary>
/// The art competition's badge: how many days are left to enter.
/// </summary>
public class CompetitionIcon : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI _daysLeftLabel;

    public void Init(int daysLeft)
    {
        _daysLeftLabel.text = string.Format(LocalizationManager.GetText("competition_days_left"), daysLeft);
    }
}
