/*
 * Drives the game's overlay screens: title, tutorial, level-complete, upgrade, win and game-over
 * panels, each an Animator whose object is switched on before its Show trigger is set. Button
 * handlers here pass progress on to FenletecGameController through StartGame, HideWellDone,
 * HideUpgrades and PlayAgain. The upgrade screen edits the controller's three upgrade levels
 * directly. It snapshots them on entry so Cancel can restore them, while Confirm keeps the raised
 * value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Fenletec
{
    public class FenletecUIManager : MonoBehaviour
    {
        [SerializeField]
        Image _blackBackground;
        [SerializeField]
        Text _levelNumber;
        [SerializeField]
        Text _comboNumber;
        [SerializeField]
        Text _bestCombo;

        [SerializeField]
        FenletecGameController _gameController;

        [SerializeField]
        Animator _tutorialScreenAnimator;

        [SerializeField]
        Animator _wellDoneAnimator;

        [SerializeField]
        Animator _titleScreenAnimator;
        [SerializeField]
        Animator _upgradeScreenAnimator;

        [SerializeField]
        Animator _youWinAnimator;
        [SerializeField]
        Animator _gameOverAnimator;

        [SerializeField]
        Text _roxAwardText;

        [SerializeField]
        Button _cancelButton;
        [SerializeField]
        Button _upgradeFrontButton;
        [SerializeField]
        Button _upgradeBackButton;
        [SerializeField]
        Button _upgradeWallButton;
        [SerializeField]
        Button _upgradeConfirmButton;
        [SerializeField]
        Text _frontUpgradeText;
        [SerializeField]
        Text _backUpgradeText;
        [SerializeField]
        Text _wallUpgradeText;
        [SerializeField]
        LocaleText _upgradeHelpText;
        [SerializeField]
        Text _winRoxAwardText;
        [SerializeField]
        Text _wellDoneLevelText;
        [SerializeField]
        Image[] FrontUpgradeImages;
        [SerializeField]
        Image[] BackUpgradeImages;
        [SerializeField]
        Sprite[] FireballUpgradeSprites;
        [SerializeField]
        GameObject[] wallUpgradeImages;

        /// <summary>
        /// Captured by ShowUpgrade and written back by CancelUpgrade, so they hold meaningful
        /// values only after ShowUpgrade has run.
        /// </summary>
        private int _previousShieldLevel;
        private int _previousFrontLevel;
        private int _previousBackLevel;

        /// <summary>
        /// Every panel and both the cancel and confirm buttons start hidden, so afterwards only the
        /// title and possibly the tutorial are visible.
        /// </summary>
        public void Awake()
        {
            _blackBackground.gameObject.SetActive(false); 
            _tutorialScreenAnimator.gameObject.SetActive(false);
            _titleScreenAnimator.gameObject.SetActive(false);
            _wellDoneAnimator.gameObject.SetActive(false);
            _upgradeScreenAnimator.gameObject.SetActive(false);
            _gameOverAnimator.gameObject.SetActive(false);
            _youWinAnimator.gameObject.SetActive(false);
            _cancelButton.gameObject.SetActive(false);
            _upgradeConfirmButton.gameObject.SetActive(false);

            ShowTitle();
            AutoShowTutorial();
            UpdateText();
        }

        public void ShowTitle() {
            ShowBlackBackground();
            _titleScreenAnimator.gameObject.SetActive(true);
        }

        private void AutoShowTutorial() {
            // A stored value of exactly 0 opens the tutorial without the player asking; any other
            // number leaves it closed. The stored text must parse as an int, or int.Parse throws.
            if (int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.FENLETEC_COMBO)) == 0) {
                _tutorialScreenAnimator.gameObject.SetActive(true);
            }
        }

        public void UpdateText()
        {
            // The controller counts levels from zero and the UI shows them from one, so levelNum 0
            // displays as 1. The upgrade labels feed level + 1 into their localized templates in
            // the same way.
            _levelNumber.text = (_gameController.levelNum + 1).ToString();
            _frontUpgradeText.text = String.Format(LocalizationManager.GetText("fenletec_upgrade_front_level"), _gameController.frontUpgradeLevel+1);
            _backUpgradeText.text = String.Format(LocalizationManager.GetText("fenletec_upgrade_rear_level"), _gameController.backUpgradeLevel+1);
            _wallUpgradeText.text = String.Format(LocalizationManager.GetText("fenletec_upgrade_wall_level"), _gameController.shieldUpgradeLevel+1);

        }

        /// <summary>
        /// Turns on one wall image per owned shield level: with shieldUpgradeLevel 1, images 0 and
        /// 1 are on and the rest are off. Fireball previews index FireballUpgradeSprites by level,
        /// and HideMaxUpgradeButtons keeps that index within the array.
        /// </summary>
        void UpdateImages() {
            for (int i=0; i < wallUpgradeImages.Length; i++) {
                if (i <= _gameController.shieldUpgradeLevel) {
                    wallUpgradeImages[i].SetActive(true);
                } else {
                    wallUpgradeImages[i].SetActive(false);
                }
            }
            foreach (Image image in FrontUpgradeImages) {
                image.sprite = FireballUpgradeSprites[_gameController.frontUpgradeLevel];
            }
            foreach (Image image in BackUpgradeImages) {
                image.sprite = FireballUpgradeSprites[_gameController.backUpgradeLevel];
            }
        }

    

        public void UpdateCombo(int combo)
        {
            _comboNumber.text = combo.ToString();
        }

        public void UpdateBestCombo(int best) {
            _bestCombo.text = best.ToString();
        }

        /// <summary>
        /// Besides closing the title, this call starts gameplay through the controller.
        /// </summary>
        public void HideTitle()
        {
            _titleScreenAnimator.SetTrigger("Hide");
            HidelackBackground();
            _gameController.StartGame();
        }

        void ShowBlackBackground() {
            // The object is switched on first, then DOFade tweens its alpha to 0.75 over one
            // second, leaving the game partly visible behind menus.
            _blackBackground.gameObject.SetActive(true);
            _blackBackground.DOFade(0.75f, 1.0f);
        }

        void HidelackBackground() {
            // Fades alpha to 0 over one second and deactivates the object only when the tween
            // completes, so the fade stays visible the whole way.
            _blackBackground.DOFade(0, 1.0f).OnComplete(() => {
                _blackBackground.gameObject.SetActive(false);
            });
        }

        public void ShowTutorial() {
            // Activated first because Awake or AutoShowTutorial may have left the tutorial object
            // inactive.
            _tutorialScreenAnimator.gameObject.SetActive(true);
            _tutorialScreenAnimator.SetTrigger("Show");
        }

        public void HideTutorial() {
            _tutorialScreenAnimator.SetTrigger("Hide");
        }

        public void WellDoneExit()
        {
        }

        public void WellDoneNext()
        {
            // Starts the panel's hide animation, then hands control back to the controller.
            _wellDoneAnimator.SetTrigger("Hide");
            _gameController.HideWellDone();
        }

        /// <summary>
        /// rox is the award shown on the panel. The heading uses the controller's levelNum at the
        /// time of the call, shown one-based, so levelNum 2 reads as level 3.
        /// </summary>
        public void WellDoneShow(int rox) {
            _roxAwardText.text = rox.ToString();
            string levelComplete = LocalizationManager.GetText("fenletec_level_complete");
            levelComplete = String.Format(levelComplete, _gameController.levelNum + 1);
            _wellDoneLevelText.text = levelComplete;
            _wellDoneAnimator.gameObject.SetActive(true);
            _wellDoneAnimator.SetTrigger("Show");
        }

        /// <summary>
        /// Resets the screen to its choose-an-upgrade state, snapshots the three levels for
        /// CancelUpgrade, then refreshes the labels and images. HideMaxUpgradeButtons runs last so
        /// it can switch off buttons that the lines above just switched on.
        /// </summary>
        public void ShowUpgrade()
        {

            _cancelButton.gameObject.SetActive(false);
            _upgradeWallButton.gameObject.SetActive(true);
            _upgradeFrontButton.gameObject.SetActive(true);
            _upgradeBackButton.gameObject.SetActive(true);
            _upgradeHelpText.gameObject.SetActive(true);
            _upgradeConfirmButton.gameObject.SetActive(false);

            _upgradeScreenAnimator.gameObject.SetActive(true);
            _upgradeScreenAnimator.SetTrigger("Show");

            _previousBackLevel = _gameController.backUpgradeLevel;
            _previousFrontLevel = _gameController.frontUpgradeLevel;
            _previousShieldLevel = _gameController.shieldUpgradeLevel;

            UpdateText();
            UpdateImages();
            HideMaxUpgradeButtons();
        }

        /// <summary>
        /// A level counts as maxed when it reaches the last index of its table. With four fireball
        /// sprites, front and back upgrades stop at level 3. The wall stops at
        /// wallHealthUpgrades.Length - 1.
        /// </summary>
        private void HideMaxUpgradeButtons() {
            if (_gameController.frontUpgradeLevel >= FireballUpgradeSprites.Length-1) {
                _upgradeFrontButton.gameObject.SetActive(false);
            }
            if (_gameController.backUpgradeLevel >= FireballUpgradeSprites.Length-1) {
                _upgradeBackButton.gameObject.SetActive(false);
            }
            if (_gameController.shieldUpgradeLevel >= _gameController.config.wallHealthUpgrades.Length-1) {
                _upgradeWallButton.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// The cancel button moves onto the chosen button's position. All three upgrade buttons
        /// hide, so only one step can be taken per visit. The controller's level rises at once, so
        /// the preview shows the result before the player confirms.
        /// </summary>
        public void LevelUpFront() {
            _cancelButton.gameObject.SetActive(true);

            _cancelButton.GetComponent<RectTransform>().anchoredPosition = _upgradeFrontButton.GetComponent<RectTransform>().anchoredPosition;

            _upgradeFrontButton.gameObject.SetActive(false);
            _upgradeBackButton.gameObject.SetActive(false);
            _upgradeWallButton.gameObject.SetActive(false);

            _upgradeHelpText.gameObject.SetActive(false);
            _upgradeConfirmButton.gameObject.SetActive(true);

            _gameController.frontUpgradeLevel++;
            UpdateText();
            UpdateImages();
        }

        /// <summary>
        /// Same flow as LevelUpFront, applied to the back fireball level.
        /// </summary>
        public void LevelUpBack() {
            _cancelButton.gameObject.SetActive(true);

            _cancelButton.GetComponent<RectTransform>().anchoredPosition = _upgradeBackButton.GetComponent<RectTransform>().anchoredPosition;


            _upgradeFrontButton.gameObject.SetActive(false);
            _upgradeBackButton.gameObject.SetActive(false);
            _upgradeWallButton.gameObject.SetActive(false);

            _upgradeHelpText.gameObject.SetActive(false);
            _upgradeConfirmButton.gameObject.SetActive(true);

            _gameController.backUpgradeLevel++;
            UpdateText();
            UpdateImages();
        }

        /// <summary>
        /// Same flow as LevelUpFront, applied to the shield level.
        /// </summary>
        public void LevelUpWall() {
            _cancelButton.gameObject.SetActive(true);

            _cancelButton.GetComponent<RectTransform>().anchoredPosition = _upgradeWallButton.GetComponent<RectTransform>().anchoredPosition;


            _upgradeFrontButton.gameObject.SetActive(false);
            _upgradeBackButton.gameObject.SetActive(false);
            _upgradeWallButton.gameObject.SetActive(false);

            _upgradeHelpText.gameObject.SetActive(false);
            _upgradeConfirmButton.gameObject.SetActive(true);

            _gameController.shieldUpgradeLevel++;
            UpdateText();
            UpdateImages();
        }

        /// <summary>
        /// Restores all three levels from the ShowUpgrade snapshot, not only the one that changed.
        /// It then rebuilds the choose state and hides maxed buttons again.
        /// </summary>
        public void CancelUpgrade() {
            _gameController.backUpgradeLevel = _previousBackLevel;
            _gameController.frontUpgradeLevel = _previousFrontLevel;
            _gameController.shieldUpgradeLevel = _previousShieldLevel;
            _cancelButton.gameObject.SetActive(false);
            _upgradeWallButton.gameObject.SetActive(true);
            _upgradeFrontButton.gameObject.SetActive(true);
            _upgradeBackButton.gameObject.SetActive(true);
            _upgradeHelpText.gameObject.SetActive(true);
            _upgradeConfirmButton.gameObject.SetActive(false);
            HideMaxUpgradeButtons();

            UpdateText();
            UpdateImages();         
        }

        /// <summary>
        /// The raised level is already stored on the controller, so confirming only closes the
        /// screen and lets the controller continue.
        /// </summary>
        public void ConfirmUpgrade() {
            _upgradeScreenAnimator.SetTrigger("Hide");
            _gameController.HideUpgrades();
        }

        public void ShowGameOver()
        {
            _gameOverAnimator.gameObject.SetActive(true);
            _gameOverAnimator.SetTrigger("Show");
        }

        /// <summary>
        /// Retrying here and PlayAgainYouWin both restart through the same PlayAgain call.
        /// </summary>
        public void RetryGameOver()
        {
            _gameOverAnimator.SetTrigger("Hide");
            _gameController.PlayAgain();
        }

        public void ShowYouWin(int rox) {
            _youWinAnimator.gameObject.SetActive(true);
            _youWinAnimator.SetTrigger("Show");
            _winRoxAwardText.text = rox.ToString();
        }

        public void PlayAgainYouWin() {
            _youWinAnimator.SetTrigger("Hide");
            _gameController.PlayAgain();
        }
    
        /// <summary>
        /// Leaves the minigame by raising a LoadPlayAreaEvent for the "Arcade" area.
        /// </summary>
        public void ExitGame() {
            EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent("Arcade"));
        }
    }
}
