/*
 * Places a loaded moshling in each mall container and drives the containers' animators: Setup
 * loads one moshling per container, and Reset replays every container's Play trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class MallWanderingMoshlingContainer : MonoBehaviour
{
    [SerializeField] private Animator _animator;

    private MoshlingView _moshlingView;

    /// <summary>
    /// Stores the view for later animation changes and starts the container's animation.
    /// </summary>
    public void Init(MoshlingView moshlingView)
    {
        _moshlingView = moshlingView;
        _animator.SetTrigger("Play");
    }

    /// <summary>
    /// Does nothing until Init has supplied a view.
    /// </summary>
    public void ChangeMoshlingsAnim(MoshlingAnimation moshlingAnimation)
    {
        if(_moshlingView != null)
        {
            _moshlingView.ChangeAnimation(moshlingAnimation);
        }
    }

    public void Play()
    {
        _animator.SetTrigger("Play");
    }
    
}



public class MallWanderingMoshlingsView : MonoBehaviour 
{
	[SerializeField] private MallWanderingMoshlingContainer[] _moshlingsContainer;

	private MoshlingLibrary _moshlingLibrary;

	public int GetNumberOfMoshlingsInMall()
	{
		return _moshlingsContainer.Length;
	}

	public void Setup( MoshlingLibrary moshlingLibrary, List<int> moshlingsToShow )
	{
		_moshlingLibrary = moshlingLibrary;

		LoadAllMoshlingsIntoContainers(moshlingsToShow);
	}

	/// <summary>
	/// Needs moshlingsToShow to hold at least as many IDs as there are containers; entry i goes
	/// into container i and extra IDs are ignored.
	/// </summary>
	private void LoadAllMoshlingsIntoContainers(List<int> moshlingsToShow)
	{

		for( int i = 0; i < _moshlingsContainer.Length; i++ )
		{

			LoadMoshling( _moshlingLibrary.GetMoshlingInfo(moshlingsToShow[i]), i );
		}
	}

    /// <summary>
    /// Parents the moshling under the container's transform, starts it idling, then hands it to the
    /// container.
    /// </summary>
    private MoshlingView LoadMoshling(MoshlingInfo moshlingInfo, int index)
    {
        MoshlingView moshlingView = MoshlingLoader.Load(moshlingInfo, _moshlingsContainer[index].transform, 1f).GetComponent<MoshlingView>();
        moshlingView.SetLayer(-2, "Foreground");
        moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);


        _moshlingsContainer[index].Init(moshlingView);
        return moshlingView;
    }

    public void Reset()
    {
        for (int i = 0; i < _moshlingsContainer.Length; i++)
        {
            _moshlingsContainer[i].Play();
        }
    }
    
}
