/*
 * Splits the gift tiles into pages of eight and handles paging left and right between them.
 * InitUIPagination must run before tiles are placed, because GetGridTransform looks up the pages
 * it builds. ClearGridPagesAndCounters undoes that work, destroying every page and counter except
 * the first pair, which are scene objects that get reused. A local lock blocks another page move
 * for 0.5 seconds, the same length as the slide-in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MailBoxPopUpGridPanelScroller : MonoBehaviour 
{
	private const float SCROLL_LOCKER_TIMER = 0.5f;
	private const int TOTAL_TILES_PER_PAGE = 8;

	[SerializeField] private GameObject _pageCounteContainer;
	[SerializeField] private MailBoxPopUpPageCounter _pageCounter;
	[SerializeField] private MailBoxPopUpGridPage _gridLayoutGroup;
	[SerializeField] private Button _navLeftButton;
	[SerializeField] private Button _navRightButton;

	private List<MailBoxPopUpGridPage> _gridPages = new List<MailBoxPopUpGridPage>();
	private List<MailBoxPopUpPageCounter> _pageCounters = new List<MailBoxPopUpPageCounter>();

	//Pagination variables.
	private int _totalPage;
	private int _currentPage;
	private bool _isUILocked = false;

	public void HideAllNavigation()
	{
		HidePaginationNavigation();
		HidePageCounter();
	}

	public void HidePageCounter()
	{
		_pageCounteContainer.SetActive(false);
	}

	private void ShowPageCounter()
	{
		_pageCounteContainer.SetActive(true);
	}

	public void AddUINavListeners()
	{
		_navRightButton.onClick.AddListener(OnRightNavButtonClicked);
		_navLeftButton.onClick.AddListener(OnLeftNavButtonClicked);
	}

	public void RemoveUINavListeners()
	{
		_navRightButton.onClick.RemoveListener(OnRightNavButtonClicked);
		_navLeftButton.onClick.RemoveListener(OnLeftNavButtonClicked);
	}

	public Transform GetGridTransform(int tileIndex)
	{
		// Tiles 0-7 give ceil of 1..8 over 8, which is 1, so page 0; tile 8 gives ceil(9/8) = 2,
		// so page 1.
		int gridIndex = Mathf.CeilToInt((tileIndex + 1) / (float)TOTAL_TILES_PER_PAGE );
		return _gridPages[gridIndex-1].transform;
	}

	public void InitUIPagination(int totalTiles)
	{
		_currentPage = 0;
		// 17 tiles make ceil(17/8) = 3 pages; 0 tiles make 0 pages, although page 0 is still added
		// below.
		_totalPage = Mathf.CeilToInt(totalTiles / (float)TOTAL_TILES_PER_PAGE );
		Debug.Log("[MailBoxPopUpGridPanelScroller] InitUIPagination _totalPage : " + _totalPage);

		ShowPageCounter();
		// This also deactivates page 0 before it is cloned, so every copy starts inactive and only
		// page 0 is switched back on below.
		HidePaginationNavigation();
		CreateGridPagesAndCounters();
		ShowCurrentPage();
		_gridPages[0].gameObject.SetActive(true);
	}

	public void ClearGridPagesAndCounters()
	{
		for(int gridIndex = 0; gridIndex < _gridPages.Count; gridIndex++)
		{
			if (gridIndex > 0)
			{
				// Page 0 and counter 0 are dropped from the lists but not destroyed, so their
				// tiles have to be removed first, as Hide does.
				Destroy(_gridPages[gridIndex].gameObject); //0 index is permanent gird page.
				Destroy(_pageCounters[gridIndex].gameObject);
			}
		}
		_gridPages.Clear();
		_pageCounters.Clear();
	}

	private void HidePaginationNavigation()
	{
		_navLeftButton.gameObject.SetActive(false);
		_navRightButton.gameObject.SetActive(false);
		_gridLayoutGroup.gameObject.SetActive(false);
	}

	private void CreateGridPagesAndCounters()
	{
		// Page 0 is snapped back to x 0 first, because an earlier scroll may have moved it aside
		// and the copies take its position.
		_gridLayoutGroup.ResetPositon();
		_gridPages.Add(_gridLayoutGroup);
		_pageCounters.Add(_pageCounter);

		for(int gridPageIndex = 0; gridPageIndex < _totalPage; gridPageIndex++)
		{
			if(gridPageIndex > 0)
			{
				_gridPages.Add(Instantiate(_gridLayoutGroup, _gridLayoutGroup.transform.parent.transform));
				_pageCounters.Add(Instantiate(_pageCounter, _pageCounter.transform.parent.transform));
			}
		}
	}

	private void OnRightNavButtonClicked()
	{
		if (!_isUILocked)
		{
			_isUILocked = true;
		
		// ShowCurrentPage hides the right button on the last page and the left button on the
		// first, which keeps _currentPage + 1 and - 1 inside the list.
		_gridPages[_currentPage].MoveOutToLeft();
		_gridPages[_currentPage + 1].MoveInFromRight();
		_currentPage++;

		ShowCurrentPage();
		StartCoroutine(ScrollLocker());
		}
	}

	private void OnLeftNavButtonClicked()
	{
		if (!_isUILocked)
		{
			_isUILocked = true;

			_gridPages[_currentPage].MoveOutToRight();
			_gridPages[_currentPage - 1].MoveInFromLeft();
			_currentPage--;

			ShowCurrentPage();
			StartCoroutine(ScrollLocker());
		}
	}

	private IEnumerator ScrollLocker()
	{
		yield return new WaitForSeconds(SCROLL_LOCKER_TIMER);
		_isUILocked = false;
	}

	private void ShowCurrentPage()
	{
		//Enable or disable navigation buttons.
		if(_currentPage == _totalPage-1)
		{
			_navRightButton.gameObject.SetActive(false);
		}
		else
		{
			_navRightButton.gameObject.SetActive(true);
		}

		if(_currentPage == 0)
		{
			_navLeftButton.gameObject.SetActive(false);
		}
		else
		{
			_navLeftButton.gameObject.SetActive(true);
		}

		SetActivePageCounter();
	}

	private void SetActivePageCounter()
	{
		for(int i = 0; i < _totalPage; i++)
		{
			_pageCounters[i].SetActive(false);
		}
		_pageCounters[_currentPage].SetActive(true);

		// With a single page, its only counter is hidden.
		if(_totalPage == 1)
		{
			_pageCounters[0].gameObject.SetActive(false);
		}
	}
}
