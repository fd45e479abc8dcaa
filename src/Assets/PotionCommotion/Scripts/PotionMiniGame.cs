/*
 * Runs one round of a two-food potion mini-game. Foods released from the inventory, or two foods
 * passed in preselected, become ingredient views that fly past the wizard's staff to two targets.
 * They then drop into the cauldron together, and the result callback fires once the player has
 * shaken it. Three counters (selected, over cauldron, in cauldron) are advanced by animation
 * callbacks, and each stage starts when its counter reaches 2. InitGame must run before anything
 * else, and ResetScene zeroes the counters for the next round. On a first-time tutorial, a cloned
 * inventory view holding dummy foods stands in for the real one until ResetScene swaps it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PotionMiniGame : MonoBehaviour, IEventListener
{
    [SerializeField]
    private InventoryView _inventoryView;
    
    [SerializeField]
    private WizardView _wizard;

    [SerializeField]
    private GameObject _favoriteMoshlingHolder;

    [SerializeField]
    private CauldronView _cauldron;
    [SerializeField] 
    private PotionIngredientView _potionIngredientPrefab;

    [SerializeField]
    private GameObject _potionIngredient1Target;
    [SerializeField]
    private GameObject _potionIngredient2Target;

    [SerializeField]
    private GameObject _miniGameCanvas;

    [SerializeField]
    private Animator _cameraAnimator;
    
    private GameModel _gameModel;

    private PotionCommotionSoundController _soundController;

    /// <summary>
    /// Views for the first and second ingredient of the current round, kept so both can be dropped
    /// into the cauldron together.
    /// </summary>
    private PotionIngredientView _ingredient1;
    private PotionIngredientView _ingredient2;
    /// <summary>
    /// Food IDs read from the ingredient views when they are captured; both are passed to the
    /// result callback, and the first is also returned by GetUnusedIngredientID.
    /// </summary>
    private int _ingredient1Id;
    private int _ingredient2Id;
    /// <summary>
    /// Number of ingredients handed in this round. A count of 1 sends the ingredient to the first
    /// target and any higher count to the second; IsPlayerInSelectionProcess is true only at
    /// exactly 1.
    /// </summary>
    private int _selectedIngredients;
    /// <summary>
    /// Incremented when an ingredient's capture animation ends; the cauldron drop starts when it
    /// reaches 2.
    /// </summary>
    private int _ingredientsOverCauldron;
    /// <summary>
    /// Incremented when an ingredient's drop animation ends; the shake preparation starts when it
    /// reaches 2.
    /// </summary>
    private int _ingredientsInCauldron;

    /// <summary>
    /// Receives both ingredient IDs and the current _autoSelected value when the shake finishes.
    /// </summary>
    private Action<int, int, bool> _onCreationResult;
    /// <summary>
    /// Receives the running selection count (1, then 2) each time an ingredient is captured.
    /// </summary>
    private Action<int> _onIngredientsSelected;
    /// <summary>
    /// Set by SetBookJustVisited and cleared by InitGame and ResetScene; while true,
    /// TriggerStartTutorial skips the tap-book prompt.
    /// </summary>
    private bool _hasJustSeenBook;

    private InventoryView _tutorialInventoryView;
    /// <summary>
    /// Points at either the tutorial clone or the real inventory view; UI enabling, refreshes and
    /// the bringDown/bringUp triggers go through this field.
    /// </summary>
    private InventoryView _currentInventoryView;
    private bool _showingTutorial;
    /// <summary>
    /// True after the recipe-book path and false after the inventory path, so the value reported at
    /// shake end comes from whichever path created the last ingredient.
    /// </summary>
    private bool _autoSelected;

    /// <summary>
    /// Resets round state, subscribes to events, chooses which inventory view to show, and spawns
    /// the favourite moshling. The wizard is not created here; LoadBigBadBill does that separately.
    /// </summary>
    public void InitGame(GameModel gameModel, PotionCommotionSoundController soundController, Action<int> onIngredientsSelected, Action<int, int, bool> onCreationResult, bool showFirstTimeTutorial)
    {
        _gameModel = gameModel;
        _soundController = soundController;
        _selectedIngredients = 0;
        _ingredientsOverCauldron = 0;
        _ingredientsInCauldron = 0;
        _hasJustSeenBook = false;
        _onCreationResult = onCreationResult;
        _onIngredientsSelected = onIngredientsSelected;
        
        SetupEvents();

        _showingTutorial = showFirstTimeTutorial;
        if (_showingTutorial)
        {
            // A throwaway inventory for the tutorial, so the player can try the game without using
            // real items.
            DummyInventory dummyInventory = new DummyInventory("",
                _gameModel.MoshlingLibrary,
                _gameModel.ItemLibrary,
                _gameModel.MoshlingLibrary.GetAdoptedMoshling(),
                "");
            // Two FOOD entries are added, one for each cauldron slot.
            dummyInventory.AddItem(ItemType.FOOD, 0);
            dummyInventory.AddItem(ItemType.FOOD, 0);

            // The real view is cloned under the same parent and then hidden rather than
            // reconfigured, so ResetScene can destroy the clone and simply reactivate the
            // original.
            _tutorialInventoryView = Instantiate(_inventoryView, _inventoryView.transform.parent);
            _inventoryView.gameObject.SetActive(false);
            _tutorialInventoryView.Setup(gameModel, dummyInventory, SetupTabToShowInInventory(), new InventoryFilter(), false);
            _tutorialInventoryView.EnableUI(true);

            _currentInventoryView = _tutorialInventoryView;
        }
        else
        {
            _inventoryView.Setup(gameModel, gameModel.InventoryModel, SetupTabToShowInInventory(),
                new InventoryFilter(), false);
            _inventoryView.EnableUI(true);
            _currentInventoryView = _inventoryView;
        }

        LoadFavoriteMoshling();
    }

    /// <summary>
    /// Each listener added here is detached by RemoveEvents in OnDestroy; both lists must stay in
    /// step.
    /// </summary>
    private void SetupEvents()
    {
        EventManager eventManager = Singleton<EventManager>.Instance; 
        eventManager.AddListener(this, "FoodReleasedEvent");
        eventManager.AddListener(this, "InventoryItemUsedAnalyticEvent");
    }

    /// <summary>
    /// Limits the inventory to the FOOD tab; a new list is built on every call.
    /// </summary>
    private List<InventoryType> SetupTabToShowInInventory()
    {
        List<InventoryType> types = new List<InventoryType>();
        types.Add(InventoryType.FOOD);
        return types;
    }

    private void LoadFavoriteMoshling()
    {
        MoshlingInfo moshlingInfo = _gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo;
        CreateMoshling(_favoriteMoshlingHolder, moshlingInfo);
    }
    
    /// <summary>
    /// Spawns the wizard's moshling inside the wizard object and hands it to the wizard view.
    /// </summary>
    public void LoadBigBadBill()
    {
        MoshlingView moshlingView = CreateMoshling(_wizard.gameObject, _wizard.GetMoshlingInfo(_gameModel.MoshlingLibrary));
        _wizard.Init(moshlingView);
    }
    
    /// <summary>
    /// Loads a moshling under the holder, puts it on layer -3 of the "Midground" sorting, resets
    /// its local scale to one and starts it idling.
    /// </summary>
    private MoshlingView CreateMoshling(GameObject moshlingHolder, MoshlingInfo info)
    {
        MoshlingView moshlingView = MoshlingLoader.Load(info, moshlingHolder.transform).GetComponent<MoshlingView>();
        moshlingView.SetLayer(-3, "Midground");
        moshlingView.gameObject.transform.localScale = Vector3.one;
        moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
        return moshlingView;
    }

    /// <summary>
    /// Routes the two subscribed event names to their handlers and returns false for every event.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        switch (evt.GetName())
        {
            case "FoodReleasedEvent":
                HandleFoodUsed(evt as FoodReleasedEvent);
                break;
            case "InventoryItemUsedAnalyticEvent":
                SendItemUsedAnalytic(evt as InventoryItemUsedAnalyticEvent);
                break;
        }

        return false;
    }

    /// <summary>
    /// Re-raises an inventory use as an ITEM_USED analytic, with the room fixed as
    /// "PotionCommotion".
    /// </summary>
    private void SendItemUsedAnalytic(InventoryItemUsedAnalyticEvent analyticEvent)
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        const AnalyticNames eventType = AnalyticNames.ITEM_USED;
        var dictionary = new Dictionary<string, object>
        {
            {"inventory_type", analyticEvent.currentInventory.ToString()},
            {"item_id", analyticEvent.itemName},
            {"method", analyticEvent.method},
            {"room_id", "PotionCommotion"}
        };
        eventManager.TriggerEvent(new FacebookAnalyticEvent(eventType, dictionary));
    }

    /// <summary>
    /// Locks the inventory, then feeds the two chosen foods in automatically, bypassing drag and
    /// drop.
    /// </summary>
    public void PreselectedFoodsInit(ItemModel foodId1, ItemModel foodId2)
    {
        _currentInventoryView.RefreshItemViews(InventoryAnimation.NONE);
        _currentInventoryView.EnableUI(false);
        StartCoroutine(AutoCreateIngredients(foodId1, foodId2));
    }

    private IEnumerator AutoCreateIngredients(ItemModel foodId1, ItemModel foodId2)
    {
        CreateIngredientFromRecipeBook(foodId1);
        // The second food waits 3.5 seconds so the first can finish its capture before the second
        // starts.
        yield return new WaitForSeconds(3.5f);
        CreateIngredientFromRecipeBook(foodId2);
    }

    /// <summary>
    /// Creates an ingredient at the favourite moshling's position. This path does not clear
    /// tutorials.
    /// </summary>
    private void CreateIngredientFromRecipeBook(ItemModel foodId)
    {
        _autoSelected = true;
        PotionIngredientView potionIngredientView = Instantiate(_potionIngredientPrefab, _miniGameCanvas.transform);
        potionIngredientView.InitFromAutoFood(foodId);
        potionIngredientView.gameObject.transform.position = _favoriteMoshlingHolder.transform.position;
        TriggerCaptureFood(potionIngredientView);
    }

    /// <summary>
    /// A drag released over the inventory counts as a cancelled drop: no ingredient is made and the
    /// callback gets false. Any other release, dragged or tapped, creates an ingredient and the
    /// callback gets true.
    /// </summary>
    private void HandleFoodUsed(FoodReleasedEvent foodReleasedEvent)
    {
        bool onCancel;
        if (foodReleasedEvent.dragged)
        {
            if (_inventoryView.IsMouseOverInventory())
            {
                onCancel = false;
            }
            else
            {
                CreateIngredientFromInventory(foodReleasedEvent.foodObject, foodReleasedEvent.foodID);
                onCancel = true;
            }
        }
        else
        {
            onCancel = true;
            CreateIngredientFromInventory(foodReleasedEvent.foodObject, foodReleasedEvent.foodID);
        }
        
        // The inventory's release callback is invoked exactly once, with the outcome.
        foodReleasedEvent.onReleasedCallback(onCancel);
    }

    private void CreateIngredientFromInventory(GameObject foodObject, int foodID)
    {
        _autoSelected = false;
        PotionIngredientView potionIngredientView = Instantiate(_potionIngredientPrefab, _miniGameCanvas.transform);
        potionIngredientView.InitFromInventory(foodObject, foodID);
        // Moves the new ingredient to the back of the canvas's draw order.
        potionIngredientView.gameObject.transform.SetAsFirstSibling();
        // CleanUpTutorials runs before StartCoroutine because it stops all coroutines; in the
        // other order, it would cancel the 7-second "one more food" prompt that is just being
        // scheduled.
        if (_selectedIngredients == 0)
        {
            CleanUpTutorials();
            StartCoroutine(DelayedAction(7, TriggerAddOneMoreFoodTutorial));
        }
        else
        {
            CleanUpTutorials();
        }

        TriggerCaptureFood(potionIngredientView);
    }

    /// <summary>
    /// Assigns the next slot to the ingredient. The first goes to target 1; the second disables the
    /// inventory UI and goes to target 2. The wizard casts, and the ingredient flies via the staff
    /// to its target, calling OnIngredientOverCauldron when it arrives.
    /// </summary>
    private void TriggerCaptureFood(PotionIngredientView potionIngredientView)
    {
        _selectedIngredients++;
        Vector3 target;
        if (_selectedIngredients == 1)
        {
            _onIngredientsSelected(_selectedIngredients);
            _ingredient1 = potionIngredientView;
            _ingredient1Id = _ingredient1.GetFoodID();
            target = _potionIngredient1Target.transform.position;
        }
        else
        {
            _currentInventoryView.EnableUI(false);
            _onIngredientsSelected(_selectedIngredients);
            _ingredient2 = potionIngredientView;
            _ingredient2Id = _ingredient2.GetFoodID();
            target = _potionIngredient2Target.transform.position;
        }

        _wizard.SetMagicAnim();
        
        potionIngredientView.IngredientCapturedAnimation(_wizard.GetStaffPosition(), target, OnIngredientOverCauldron);
    }

    private void OnIngredientOverCauldron()
    {
        _ingredientsOverCauldron++;
        _wizard.SetIdelAnim();
        // When both ingredients have arrived, the cauldron layer is set for the drop, the landing
        // counter is cleared, and the drop follows after 0.7 seconds.
        if (_ingredientsOverCauldron == 2)
        {
            _cauldron.SetCauldronLayerPositionForIngredientsDrop();
            _ingredientsInCauldron = 0;
            StartCoroutine(DelayedAction(.7f, TriggerDropIngredients));
        }
    }

    private void TriggerDropIngredients()
    {
        _soundController.IngredientsMergeSound();
        // Both ingredients get the same value, target 1's x minus target 2's x; for example,
        // targets at x = -2 and x = 2 give -4.
        float directionMod = _potionIngredient1Target.transform.position.x - _potionIngredient2Target.transform.position.x;
        _ingredient1.IngredientCauldronDropAnimation(directionMod, OnIngredientInCauldron);
        _ingredient2.IngredientCauldronDropAnimation(directionMod, OnIngredientInCauldron);
    }

    /// <summary>
    /// When both ingredients have landed, the cauldron layer is restored and the shake preparation
    /// begins.
    /// </summary>
    private void OnIngredientInCauldron()
    {
        _ingredientsInCauldron++;
        if (_ingredientsInCauldron == 2)
        {
            _cauldron.ResetCauldronLayerPosition();
            StartCoroutine(TriggerPrepareForCauldronShake());
        }
    }

    /// <summary>
    /// Plays the sound and magic animation, waits 0.5 s, starts the cauldron's shake preparation
    /// and the camera shake trigger, then after another 0.5 s lowers the inventory with bringDown.
    /// </summary>
    private IEnumerator TriggerPrepareForCauldronShake()
    {
        _soundController.PrepareForCauldronShake();
        _wizard.SetMagicAnim();
        yield return new WaitForSeconds(0.5f);
        _cauldron.PrepareForShake(OnFinishedPrepareForShake);
        _cameraAnimator.SetTrigger("startCauldronShake");
        yield return new WaitForSeconds(0.5f);
        _currentInventoryView.GetComponentInChildren<Animator>().SetTrigger("bringDown");
    }

    /// <summary>
    /// Hands control to the player's shake and raises the shake tutorial with a 4-second value.
    /// </summary>
    private void OnFinishedPrepareForShake()
    {
        _cauldron.WaitForPlayerShake(OnShakeFinished, true, true);
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncommotion_shake", null, null, false, true, 4f));
    }

    /// <summary>
    /// Ends the round by clearing prompts, idling the wizard and reporting the result; the
    /// cauldron's magic stops afterwards.
    /// </summary>
    private void OnShakeFinished()
    {
        CleanUpTutorials();
        _wizard.SetIdelAnim();
        _onCreationResult(_ingredient1Id, _ingredient2Id, _autoSelected);
        _cauldron.StopMagic();
    }

    /// <summary>
    /// After a tutorial round, destroys the clone and reactivates the real view with real inventory
    /// data. Both animator triggers are reset so a queued bringDown or bringUp does not fire on the
    /// restored view. After a normal round, the current view is raised with bringUp. Both paths
    /// then reset the cauldron, camera, UI and counters.
    /// </summary>
    public void ResetScene()
    {
        if (_showingTutorial)
        {
            Destroy(_tutorialInventoryView.gameObject);
            _inventoryView.gameObject.SetActive(true);
            _inventoryView.Setup(_gameModel, _gameModel.InventoryModel, SetupTabToShowInInventory(), new InventoryFilter(), false);
            Animator animator = _inventoryView.GetComponentInChildren<Animator>();
            animator.ResetTrigger("bringDown");
            animator.ResetTrigger("bringUp");
            _currentInventoryView = _inventoryView;
            _showingTutorial = false;
        }
        else
        {
            _currentInventoryView.GetComponentInChildren<Animator>().SetTrigger("bringUp");
        }

        _cauldron.DropCauldronOnFloor();
        _cameraAnimator.SetTrigger("endCauldronShake");
        _currentInventoryView.EnableUI(true);
        _selectedIngredients = 0;
        _ingredientsOverCauldron = 0;
        _ingredientsInCauldron = 0;
        _hasJustSeenBook = false;
    }
    
    public void SetBookJustVisited()
    {
        _hasJustSeenBook = true;
    }
    
    public void OnDestroy()
    {
        RemoveEvents();
    }

    private void RemoveEvents()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.DetachListener(this, "FoodReleasedEvent");
        eventManager.DetachListener(this, "InventoryItemUsedAnalyticEvent");
    }

    /// <summary>
    /// True only between the first and second ingredient.
    /// </summary>
    public bool IsPlayerInSelectionProcess()
    {
        if (_selectedIngredients == 1)
        {
            return true;
        }

        return false;
    }
    
    public int GetUnusedIngredientID()
    {
        return _ingredient1Id;
    }
    
    /// <summary>
    /// Prompts only before any ingredient is chosen. With at most one discovered potion and the
    /// book not just visited, the tap-book prompt is shown; for example, 1 and not visited gives
    /// book, and 2 gives drop-two-food.
    /// </summary>
    public void TriggerStartTutorial(int discoveredPotionAmount)
    {
        if (_selectedIngredients == 0)
        {
            if (discoveredPotionAmount <= 1 && !_hasJustSeenBook)
            {
                TriggerTapBookTutorial();
            }
            else
            {
                TriggerDrop2FoodTutorial();
            }
        }
    }

    private void TriggerDrop2FoodTutorial()
    {
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncommotion_drop_2_food", null, null, false, true, 7f));
    }

    /// <summary>
    /// The drop-two-food prompt follows 10 seconds later unless coroutines are stopped first.
    /// </summary>
    private void TriggerTapBookTutorial()
    {
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncommotion_book", null, null, false, false, 5f));
        StartCoroutine(DelayedAction(10, TriggerDrop2FoodTutorial));
    }

    private void TriggerAddOneMoreFoodTutorial()
    {
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncommotion_1_more_food", null, null, false, true, 7f));
    }

    /// <summary>
    /// Stops every coroutine on this component, not only the tutorial timers, and then ends, clears
    /// and stops repeating any tutorial shown through the event system.
    /// </summary>
    public void CleanUpTutorials()
    {
        StopAllCoroutines();
        EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        EventManager.Instance.TriggerEvent(new EndTutorialEvent());
        EventManager.Instance.TriggerEvent(new ClearTutorialEvent());
    }
    
    /// <summary>
    /// Shared timer: waits the given seconds, then runs the action; it is cancelled by
    /// StopAllCoroutines.
    /// </summary>
    private IEnumerator DelayedAction(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    public void RefreshInventoryView()
    {
        _currentInventoryView.RefreshItemViews(InventoryAnimation.NONE);
    }
}
