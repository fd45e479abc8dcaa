/*
 * Lays out one moshling set as stacked shelf rows: three entries on the first row and four on each
 * row after, with the adopted moshling forced into the first slot and drawn by its own prefab.
 * Each row gets a tinted background under _backgroundTarget and a shelf under _shelfTarget, and
 * entries receive the shelf as their parent. For the Friendlies set, outside visiting mode, empty
 * slots are filled with add-friend buttons whose online state SetOffLineStatus forwards. After all
 * rows are built, the layout spacing and minimum height are sized from the final row count.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoshlingCollectionStackedSetView : MoshlingCollectionSetView
{
    [SerializeField] private Text _setLabel;
    [SerializeField] private MoshlingCollectionStackedSetViewBG _backgroundPrefab;
    [SerializeField] private GameObject _shelfPrefab;
    [SerializeField] private Transform _backgroundTarget;
    [SerializeField] private Transform _shelfTarget;
    [SerializeField] private AddFriendShelfView _addFriendShelfViewPrefab;

    /// <summary>
    /// Add-friend buttons made by InitFriendShelfButtons; SetOffLineStatus walks this list.
    /// </summary>
    private List<AddFriendShelfView> _addFriendShelfViews = new List<AddFriendShelfView>();

    private const int MOSHLINGS_IN_FIRST_ROW = 3;
    private const int MOSHLINGS_IN_SUBSEQUENT_ROWS = 4;
    /// <summary>
    /// Height of one row in layout units, used for the layout spacing, the minimum height and the
    /// scroll offset.
    /// </summary>
    private const int SPACING = 195;

    private int _rowsNeeded;
    /// <summary>
    /// Set when the last planned row was full and an extra row was made for add-friend buttons;
    /// Setup then counts that row in the layout size.
    /// </summary>
    private bool _hasAddedExtraRow = false;

    public void Setup(MoshlingCollectionMoshlingView moshlingEntryPrefab, MoshlingCollectionAdoptedMoshlingView adoptedMoshlingPrefab,
        string setName, Color setColour, Color textColour, List<MoshlingModel> moshlings, int unlockedMoshlingID, 
        MoshlingModel adoptedMoshling, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, 
        bool isFriendlies, MonstarModel monstarModel, Action onReturnOnlineRetry)
    {
        _setColour = setColour;
        _setLabel.text = LocalizationManager.GetText(String.Format("moshling_set_{0}", setName.ToLower())).ToUpper();
        _setLabel.color = textColour;
        _rowsNeeded = CalculateRowsNeeded(moshlings.Count);

        int processedCount = 0;
        int moshlingsInCurrentRow = MOSHLINGS_IN_FIRST_ROW;

        // Swaps the adopted moshling into index 0 so the first loop pass draws it with the adopted
        // prefab; it must be in the list, since an IndexOf result of -1 makes the indexer throw.
        moshlings[moshlings.IndexOf(adoptedMoshling)] = moshlings[0];
        moshlings[0] = adoptedMoshling;

        for (int rowCount = 0; rowCount < _rowsNeeded; rowCount++)
        {
            GameObject rowHolder = createNewRow(isFriendlies);
            // Clamps the last row to the moshlings left. With 10 moshlings the rows take indices
            // 0–2, 3–6 and 7–9.
            int endCount = processedCount + Mathf.Min(moshlingsInCurrentRow, moshlings.Count - processedCount);

            for (int j = processedCount; j < endCount; j++)
            {
                if (j == 0)
                {
                    CreateAdoptedMoshlingSetEntry(adoptedMoshlingPrefab, moshlings[j], unlockedMoshlingID, moshlingsThumbnails,
                        moshlingLibrary, isFriendlies, monstarModel, rowHolder.transform);
                }
                else
                {
                    CreateMoshlingSetEntry(moshlingEntryPrefab, moshlings[j], unlockedMoshlingID, moshlingsThumbnails,
                        moshlingLibrary, isFriendlies, monstarModel, rowHolder.transform);
                }
            }

            if (isFriendlies && !moshlingLibrary.IsVisiting)
            {
                InitFriendShelfButtons(endCount - processedCount, moshlingsInCurrentRow, rowCount + 1, rowHolder.transform,
                    moshlingsThumbnails, isFriendlies, onReturnOnlineRetry);
            }

            processedCount += moshlingsInCurrentRow;
            // Only the first pass runs with three slots, so the adopted row is organised once and
            // every later row takes four.
            if (moshlingsInCurrentRow == MOSHLINGS_IN_FIRST_ROW)
            {
                OrganizeAdoptedMoshlingRow();
                moshlingsInCurrentRow = MOSHLINGS_IN_SUBSEQUENT_ROWS;
            }
        }

        if (_hasAddedExtraRow)
        {
            _rowsNeeded++;
        }

        // Negative spacing pulls the layout's children up so they overlap by the full rows height.
        // For example, three rows give a spacing of -585 and a minHeight of 585 - 30 = 555.
        gameObject.GetComponent<VerticalLayoutGroup>().spacing = -SPACING * _rowsNeeded;
        gameObject.GetComponent<LayoutElement>().minHeight = SPACING * _rowsNeeded - 10 * _rowsNeeded;
    }

    public override void SetOffLineStatus(bool isOnline)
    {
        for (int i = 0; i < _addFriendShelfViews.Count; i++)
        {
            _addFriendShelfViews[i].SetOffLineStatus(isOnline);
        }
    }

    private int CalculateRowsNeeded(int moshlingCount)
    {
        int rowsNeeded = 1;
        if (moshlingCount > MOSHLINGS_IN_FIRST_ROW)
        {
            // For example, 10 moshlings need 1 + ceil(7 / 4) = 3 rows, and 0 to 3 moshlings need
            // one row.
            rowsNeeded = 1 + Mathf.CeilToInt((moshlingCount - MOSHLINGS_IN_FIRST_ROW) / (float)MOSHLINGS_IN_SUBSEQUENT_ROWS);
        }
        return rowsNeeded;
    }

    /// <summary>
    /// Adds a background and a shelf in the set colour for one row and returns the shelf, which
    /// entries and add-friend buttons are parented to.
    /// </summary>
    private GameObject createNewRow(bool isFriendlies)
    {
        MoshlingCollectionStackedSetViewBG background = Instantiate(_backgroundPrefab);
        background.GetComponentInChildren<Image>().color = _setColour;
        background.transform.SetParent(_backgroundTarget, false);

        if (isFriendlies)
        {
            background.SetFriendliesPattern();
        }

        GameObject shelf = Instantiate(_shelfPrefab);
        shelf.GetComponentInChildren<Image>().color = _setColour;
        shelf.transform.SetParent(_shelfTarget, false);

        return shelf;
    }

    private void InitFriendShelfButtons(int friendliesInRow, int moshlingsSpaceInRow, int currentRow, Transform target,
        Dictionary<string, Sprite> moshlingsThumbnails, bool isFriendlies, Action onReturnOnlineRetry)
    {
        int emptySpots = moshlingsSpaceInRow - friendliesInRow;

        // The last planned row is full, for example 7 friendlies filling 3 + 4, so a new row with
        // four add-friend slots is added.
        if (currentRow == _rowsNeeded && emptySpots == 0)
        {
            target = createNewRow(isFriendlies).transform;
            _hasAddedExtraRow = true;
            emptySpots = MOSHLINGS_IN_SUBSEQUENT_ROWS;
        }

        _addFriendShelfViews.Clear();
        for (int i = 0; i < emptySpots; i++)
        {
            AddFriendShelfView addFriendShelfView = Instantiate(_addFriendShelfViewPrefab);
            addFriendShelfView.Init(moshlingsThumbnails, target, onReturnOnlineRetry);
            _addFriendShelfViews.Add(addFriendShelfView);
        }
    }

    public override float GetScrollPosition()
    {
        // Scroll target used by MoshlingCollectionView: the set's local y plus one row height.
        return transform.localPosition.y + SPACING;
    }
}
