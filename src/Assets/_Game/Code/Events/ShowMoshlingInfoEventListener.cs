/*
 * Opens an existing moshling info pop-up instead of cloning a prefab. It configures the pop-up
 * from the event plus state held since construction: the game model, the library, the adopted
 * moshling and several callbacks. After setup it runs the shown callback.
 */
using System;
using UnityEngine;

public class ShowMoshlingInfoEventListener : IEventListener
{
    private MoshlingCollectionInfoPopup _infoPopup;
    private Action _onPopUpShown;
    private MoshlingModel _adoptedMoshling;
    private GameModel _gameModel;
    private MoshlingLibrary _moshlingLibrary;
    private Action _onFavouriteChanged;
    private Action _onOnlineRetry;
    
    public ShowMoshlingInfoEventListener(MoshlingCollectionInfoPopup popup, GameModel gameModel, int unlockedMoshlings, MoshlingModel adoptedMoshling, Action onPopUpShown, Action onFavouriteChanged, MoshlingLibrary moshlingLibrary, Action onOnlineRetry)
    {
        _infoPopup = popup;
        _gameModel = gameModel;
        _moshlingLibrary = moshlingLibrary;
        _onPopUpShown = onPopUpShown;
        _onFavouriteChanged = onFavouriteChanged;
        _adoptedMoshling = adoptedMoshling;
        _onOnlineRetry = onOnlineRetry;
    }

    public bool HandleEvent(IEvent evt)
    {
        // Events that arrive while the pop-up is active in the hierarchy are dropped, so an open
        // pop-up is never reconfigured.
        if (!_infoPopup.gameObject.activeInHierarchy)
        {
            ShowMoshlingInfoEvent showMoshlingInfoEvent = evt as ShowMoshlingInfoEvent;
            if (showMoshlingInfoEvent.moshlingModel != null)
            {
                _infoPopup.gameObject.SetActive(true);

                // Adoption is decided by reference equality between the stored adopted moshling
                // and the event's model. This is separate from the event's own isAdoptedMoshling
                // flag, and both go to Setup.
                bool isAdopted = _adoptedMoshling == showMoshlingInfoEvent.moshlingModel;
                _infoPopup.Setup(_gameModel, showMoshlingInfoEvent.moshlingModel, showMoshlingInfoEvent.moshlingHatched, showMoshlingInfoEvent.colour, isAdopted, _onFavouriteChanged, _moshlingLibrary, showMoshlingInfoEvent.isAdoptedMoshling, showMoshlingInfoEvent.isFriendlies, showMoshlingInfoEvent.monstarModel, _onOnlineRetry);
                _onPopUpShown();
            }
        }

        return true;
    }
}
