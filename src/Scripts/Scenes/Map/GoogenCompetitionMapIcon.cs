/*
 * Shows a map icon only while a competition is active: the icon starts hidden in Awake, and Init
 * turns it on when the model exists and reports itself active.
 */
using UnityEngine;

public class GoogenCompetitionMapIcon : MonoBehaviour
{
    [SerializeField] private GameObject _competitionIcon;

    private void Awake()
    {
        _competitionIcon.gameObject.SetActive(false);
    }

    public void Init(GoogenheimModel googenheimModel)
    {
        var model = googenheimModel.competitionModel;
        if (model != null)
        {
            _competitionIcon.gameObject.SetActive(model.isActive);
        }
        else
        {
            _competitionIcon.gameObject.SetActive(false);
        }
    }
}
