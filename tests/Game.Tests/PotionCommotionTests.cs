// Potion commotion: the recipes two foods make and the potions discovered, and the cauldron shaken by dragging it.
// PotionMiniGameController (an AbstractMinigameInterface), the results view (AwardItemEvent) and PotionMiniGame
// (the inventory's InventoryView) wait for the Game scene and the inventory.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static SceneHost;

public class PotionCommotionTests
{
    public PotionCommotionTests()
    {
        GameHost.FreshStart();
    }

    [Fact]
    public void TwoFoodsMakeTheirRecipesPotionInEitherOrderAndADiscoveryIsKeptAcrossARestart()
    {
        GameHost.BootstrapBehindTheLicence();
        GameModel gameModel = new GameModel();
        PotionRecipesController recipes = new PotionRecipesController();
        recipes.Init(gameModel);

        PotionRecipeModel twinPeaks = recipes.GetPotionRecipeResult(1, 0);
        Assert.Equal("Twin Peaks", twinPeaks.potion.name);
        Assert.Same(twinPeaks, recipes.GetPotionRecipeResult(0, 1));
        Assert.Null(recipes.GetPotionRecipeResult(0, 2));
        Assert.False(recipes.HasDiscoveredPotion(twinPeaks));
        recipes.AddDiscoveredPotion(twinPeaks);
        recipes.AddDiscoveredPotion(recipes.GetPotionRecipeResult(5, 3));
        recipes.AddDiscoveredPotion(twinPeaks);

        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        PotionRecipesController reloaded = new PotionRecipesController();
        reloaded.Init(gameModel);
        Assert.Equal(2, reloaded.GetDiscoveredPotionAmount());
        Assert.Equal(new[] { true, false, true }, reloaded.AllRecipes.Select(r => r.isDicovered));
    }

    [Fact]
    public void TheCauldronLiftedIsShakenByThirtyDragsAcrossItThenBrewsAndDropsBack()
    {
        CauldronView cauldron = BuildCauldron();
        AudioLog audio = new AudioLog();
        EventManager.Instance.AddListener(audio, PlayAudioEvent.NAME);
        bool lifted = false, brewed = false;

        cauldron.PrepareForShake(() => lifted = true);
        Assert.True(Engine.RunUntil(() => lifted, 100));
        cauldron.WaitForPlayerShake(() => brewed = true);
        Vector3 onCauldron = Camera.main.WorldToScreenPoint(cauldron.transform.position);
        Input.mousePosition = onCauldron;
        Input.SetMouseButton(0, true);
        for (int drag = 0; drag < 40; drag++)
        {
            Engine.Step();
            Input.mousePosition = onCauldron + new Vector3(drag % 2 == 0 ? 120f : -120f, 0f, 0f);
        }
        Input.SetMouseButton(0, false);
        Engine.Run(20);
        Animator coffee = cauldron.transform.Find("Coffee").GetComponent<Animator>();

        Assert.Equal(30, audio.clips.Count(c => c.StartsWith("shake")));
        Assert.Equal(1.8f, cauldron.transform.position.y, 3);
        Assert.True(coffee.GetBool("coffeeCupDown"));
        Assert.False(brewed);
        cauldron.GetComponent<AnimationEventReciever>().OnAnimationEvent("PotionCreationFinished");
        Assert.True(brewed);
        cauldron.DropCauldronOnFloor();
        Engine.Run(20);
        Assert.Equal(-2f, cauldron.transform.position.y, 3);
        Assert.Contains("cauldronDrop", audio.clips);
    }

    private class AudioLog : IEventListener
    {
        public readonly List<string> clips = new List<string>();

        public bool HandleEvent(IEvent evt)
        {
            clips.Add(((PlayAudioEvent)evt).audioClip.name);
            return true;
        }
    }

    // The cauldron of the PotionCommotion scene, on the floor under the camera
    private static CauldronView BuildCauldron()
    {
        GameObject camera = Root("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        GameObject root = Root("Cauldron");
        root.transform.position = new Vector3(0f, -2f, 0f);
        CauldronView cauldron = root.AddComponent<CauldronView>();
        BoxCollider2D collider = root.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(3f, 3f);
        PotionCommotionSoundController sound = root.AddComponent<PotionCommotionSoundController>();
        foreach (string clip in new[] { "_jungleMusicIntro", "_jungleMusicLoop", "_jungleWhistleLoop", "_jungleDrumsLoop", "_JungleDrumsLoop2", "_jungleCreepyVoiceLoop", "_jungleCreepyVoiceLoop2", "_magic", "_shake1", "_shake2", "_mixSucces", "_wrongMix", "_cauldronDrop" })
            Set(sound, clip, new AudioClip { name = clip.TrimStart('_') });
        GameObject fire = Child(root, "Fire", false);
        FireView fireView = fire.AddComponent<FireView>();
        Set(fireView, "_spriteRenderers", new[] { Add<SpriteRenderer>(fire, "Flames"), Add<SpriteRenderer>(fire, "Logs") });
        Set(cauldron, "_cauldronMagicAnimator", Add<Animator>(root, "Magic"));
        Set(cauldron, "_cauldronCoffeeAnimator", Add<Animator>(root, "Coffee"));
        Set(cauldron, "_boxCollider2D", collider);
        Set(cauldron, "_soundController", sound);
        Set(cauldron, "_eventReciever", root.AddComponent<AnimationEventReciever>());
        Set(cauldron, "_fireView", fireView);
        Set(cauldron, "_cauldronTopSpriteRenderer", Add<SpriteRenderer>(root, "Top"));
        Activate(camera, root);
        return cauldron;
    }
}
