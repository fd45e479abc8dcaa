/*
 * Drives potions through the treehouse: a regular player's favourite moshling is given potions
 * from the inventory's Potions tab, and its view, physics, scale and the room floor are checked
 * while each effect runs and after it wears off. OpenRoomWithPotions must run first in every test;
 * it fills the shared fields _model, _room and _moshling and starts logging tutorial requests into
 * _tutorials. Those requests show what happened: tutorial_potion_finished marks an effect wearing
 * off, and tutorial_potion_already_on marks a potion refused while another is working. Give taps
 * an icon and waits, Potions reads an inventory count, and WoreOff counts the finish tutorials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GAF.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class PotionsTests
{
    /// <summary>
    /// The number of frames each potion in the main test is given for its wear-off tutorial to
    /// appear.
    /// </summary>
    private const int EffectFrames = 1800;

    /// <summary>
    /// Tutorial IDs in the order they were requested, filled in by TutorialLog.
    /// </summary>
    private readonly List<string> _tutorials = new List<string>();
    private GameModel _model;
    private TreehouseRoomController _room;
    private WanderingMoshlingController _moshling;

    public PotionsTests()
    {
        GameHost.FreshStart();
    }

    private class TutorialLog : IEventListener
    {
        private readonly List<string> _ids;
        /// <summary>
        /// The log registers itself for TutorialEvent as soon as it is constructed.
        /// </summary>
        public TutorialLog(List<string> ids) { _ids = ids; Singleton<EventManager>.Instance.AddListener(this, TutorialEvent.NAME); }
        public bool HandleEvent(IEvent evt) { _ids.Add(((TutorialEvent)evt).Request.TutorialID); return false; }
    }

    /// <summary>A regular of the treehouse holding one of each potion, in a room with the favourite moshling, the
    /// inventory open on its Potions tab.</summary>
    private void OpenRoomWithPotions()
    {
        GameController game = GameScene.Start(() => TreehouseRoomScene.Regular(model =>
        {
            // Adds one each of potion ids 0 to 14.
            for (int id = 0; id < 15; id++) model.InventoryModel.AddItem(ItemType.POTION, id);
        }));
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        _model = game.GameModel;
        _room = TreehouseRoomScene.Open(_model);
        // Single throws unless the room holds exactly one favourite wandering moshling.
        _moshling = Object.FindObjectsOfType<WanderingMoshlingController>().Single(m => m.isFavorite);
        // Logging starts only after the room is open, so earlier tutorials are not recorded.
        new TutorialLog(_tutorials);
        Object.FindObjectOfType<ChestInventoryButton>().Button.onClick.Invoke();
        InventoryScene.OpenTab<PotionTab>();
    }

    private int Potions(int id)
    {
        return _model.InventoryModel.ItemQuantity(_model.InventoryModel.GetItemModel(ItemType.POTION, id));
    }

    private int WoreOff()
    {
        return _tutorials.Count(t => t == "tutorial_potion_finished");
    }

    private static InventoryItemIconView Icon(int id)
    {
        // Returns the first icon on the open tab whose item id matches, and throws if there is
        // none.
        return InventoryScene.Icons().First(i => i.itemModel.itemID == id);
    }

    /// <summary>The potion's icon tapped: the favourite drinks it; then the second the inventory takes before it
    /// answers taps again.</summary>
    private void Give(int id)
    {
        InventoryScene.Tap(Icon(id));
        Engine.Run(22);
    }

    [Fact]
    public void EveryPotionTheFavouriteDrinksRunsItsEffectAndWearsOff()
    {
        OpenRoomWithPotions();
        MoshlingView view = _moshling.GetComponentInChildren<MoshlingView>();
        GAFBakedMovieClip clip = view.GetComponent<GAFBakedMovieClip>();
        Rigidbody2D body = _moshling.GetComponentInChildren<Rigidbody2D>();
        BoxCollider2D floor = _room.GetTreehouseFloor();
        // These baselines are taken before any potion is given, and every after-check compares
        // against them.
        Vector3 scale = _moshling.transform.localScale;
        float gravity = body.gravityScale, speed = _moshling.moveSpeedModifier;
        uint fps = clip.settings.targetFPS;
        // Refreshed before each potion, so potion 12 is checked for exactly one new dirt.
        int dirt = 0;
        Func<int> dirts = () => Object.FindObjectsOfType<TreehouseDirt>().Length;
        Func<uint> frame = clip.getCurrentFrameNumber;
        Func<Color> colour = () => clip.cachedRenderer.sharedMaterial.GetColor("_CustomColorMultiplier");
        Func<GameObject> heart = () => Object.FindObjectOfType<TreehouseMoshlingsView>().GetHeartAnimation().gameObject;
        // True when, over three frames, the frame number drops or stays on the sequence's end
        // frame. Potion 1 needs this twice in a row.
        bool Backwards() { uint f = frame(); Engine.Run(3); return frame() < f || frame() == clip.currentSequence.endFrame; }
        // True when, over three frames, the sequence is no longer idle or the frame has not
        // advanced.
        bool Stopped() { string sequence = clip.currentSequence.name; uint f = frame(); Engine.Run(3); return sequence != "idle" || frame() == f; }
        // True when, over two frames, the moshling moves left while facing RIGHT or moves right
        // while facing LEFT.
        bool Moonwalking()
        {
            float x = _moshling.transform.position.x;
            Engine.Run(2);
            float moved = _moshling.transform.position.x - x;
            MoshlingAnimation facing = view.GetCurrentAnimation();
            return moved < 0f && facing == MoshlingAnimation.RIGHT || moved > 0f && facing == MoshlingAnimation.LEFT;
        }
        // Each row holds a potion id, a check made right after the potion is drunk, and a check
        // made after it wears off. For example, potion 2 doubles localScale and potion 14 halves
        // it. Potion 5 triples the frame rate and divides move speed by 3. Potion 6 halves the
        // frame rate (integer division on the uint) and doubles the speed.
        var potions = new (int id, Func<bool> during, Func<bool> after)[]
        {
            (0, () => !view.GetComponent<MeshRenderer>().enabled && _moshling.transform.childCount > 2, () => view.GetComponent<MeshRenderer>().enabled && _moshling.transform.childCount == 2),
            (1, () => Backwards() && Backwards(), Stopped),
            (2, () => _moshling.transform.localScale == scale * 2f, () => _moshling.transform.localScale == scale),
            (3, () => body.gravityScale == 30f && floor.sharedMaterial.bounciness == 0f, () => body.gravityScale == gravity && floor.sharedMaterial.bounciness == 0.2f),
            (4, Moonwalking, () => !Moonwalking()),
            (5, () => clip.settings.targetFPS == fps * 3 && _moshling.moveSpeedModifier == speed / 3, () => clip.settings.targetFPS == fps && _moshling.moveSpeedModifier == speed),
            (6, () => clip.settings.targetFPS == fps / 2 && _moshling.moveSpeedModifier == speed * 2, () => clip.settings.targetFPS == fps && _moshling.moveSpeedModifier == speed),
            (7, () => body.isKinematic && _moshling.transform.position.y > 1f, () => !body.isKinematic && view.GetComponent<BoxCollider2D>().enabled),
            (8, () => view.transform.Find("FartAnim(Clone)") != null, () => view.transform.Find("FartAnim(Clone)") == null),
            (9, () => colour() != Color.white, () => colour() == Color.white),
            (10, () => floor.sharedMaterial.bounciness == 0.9f && body.gravityScale == 0.3f, () => floor.sharedMaterial.bounciness == 0.2f && body.gravityScale == gravity),
            (11, () => heart().activeSelf, () => !heart().activeSelf),
            (12, () => dirts() == dirt + 1, () => true),
            (13, () => _moshling.transform.localScale.y == -scale.y && body.gravityScale == -gravity, () => _moshling.transform.localScale == scale && body.gravityScale == gravity),
            (14, () => _moshling.transform.localScale == scale / 2f, () => _moshling.transform.localScale == scale),
        };
        foreach (var potion in potions)
        {
            int woreOff = WoreOff();
            dirt = dirts();
            Give(potion.id);
            // Only one of each potion was added, so a drunk potion leaves a count of 0.
            Assert.True(Potions(potion.id) == 0, "potion " + potion.id + " drunk");
            Assert.True(potion.during(), "potion " + potion.id + " takes effect");
            // The rocket lands and the drop potion drops its gem at once: both end early, without the wear-off tutorial
            Assert.Equal(potion.id != 7 && potion.id != 12, Engine.RunUntil(() => WoreOff() > woreOff, EffectFrames));
            Assert.True(potion.after(), "potion " + potion.id + " wears off");
        }
        // After all fifteen have been drunk, the inventory's potion list is empty.
        Assert.Empty(_model.InventoryModel.items[ItemType.POTION]);
    }

    [Fact]
    public void APotionDroppedAwayFromTheMoshlingOrGivenWhileAnotherWorksStaysInTheInventory()
    {
        OpenRoomWithPotions();
        Vector3 scale = _moshling.transform.localScale;
        float speed = _moshling.moveSpeedModifier;
        // The potion is dropped at (4, 2, 0), away from the favourite, and 25 frames let the icon
        // settle.
        InventoryScene.Drag(Icon(2), new Vector3(4f, 2f, 0f));
        Engine.Run(25);
        Assert.Equal(1, Potions(2));
        // The tab still lists ids 0 to 7 in order, so the dropped icon is back in its place and
        // potion 2 had no effect.
        Assert.Equal(Enumerable.Range(0, 8), InventoryScene.Icons().Select(i => i.itemModel.itemID));
        Assert.Equal(scale, _moshling.transform.localScale);

        Give(2);
        // Potion 5 is given while potion 2 is still working. It stays in the inventory, the
        // already_on tutorial is requested, and neither the doubled scale nor the move speed
        // changes.
        Give(5);
        Assert.Equal(0, Potions(2));
        Assert.Equal(1, Potions(5));
        Assert.Contains("tutorial_potion_already_on", _tutorials);
        Assert.Equal(scale * 2f, _moshling.transform.localScale);
        Assert.Equal(speed, _moshling.moveSpeedModifier);
        Assert.Contains(5, InventoryScene.Icons().Select(i => i.itemModel.itemID));
    }

    [Fact]
    public void LeavingTheRoomWearsAPotionOffAtOnce()
    {
        OpenRoomWithPotions();
        BoxCollider2D floor = _room.GetTreehouseFloor();
        // Potion 3 drops the floor's bounciness to 0.
        Give(3);
        Assert.Equal(0f, floor.sharedMaterial.bounciness);

        // Two frames after the room unloads, the floor is back at 0.2, and no wear-off tutorial
        // has been requested.
        _room.UnLoadRoom();
        Engine.Run(2);
        Assert.Equal(0.2f, floor.sharedMaterial.bounciness);
        Assert.Equal(0, WoreOff());
    }
}
