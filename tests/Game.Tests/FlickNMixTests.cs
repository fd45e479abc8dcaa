// Flick'n'Mix: a round on the belt played by taps, scored and ended by FlickNMixMiniGame, and the stars a recipe keeps.
// FlickNMixGameController (an AbstractMinigameInterface) and the results view (AwardItemEvent) wait for the Game scene.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class FlickNMixTests
{
    public FlickNMixTests()
    {
        GameHost.FreshStart();
    }

    [Fact]
    public void ARoundScoresTheFoodsFlickedLessGlumpsAndMissesAndEndsWithTheMachineEmptied()
    {
        GameModel gameModel = GameModelWithGlumps();
        FlickNMixMiniGame minigame = BuildMinigame(out FlickNMixSoundEffects sound);
        FlickNMixFlickController flick = minigame.GetComponentInChildren<FlickNMixFlickController>(true);
        Collider2D zone = flick.GetComponent<Collider2D>();
        Transform machine = minigame.transform.Find("Machine");
        RecipeModel fruitSalad = LoadRecipes(gameModel).First(r => r.recipe.name == "Fruit Salad");
        float? result = null;

        minigame.StartGame(fruitSalad, gameModel.MoshlingLibrary, sound, percent => result = percent, new Vector3(0f, 700f, 0f));
        Collider2D inZone = null;
        int foods = 0, glumps = 0;
        for (int frame = 0; frame < 1500 && result == null; frame++)
        {
            Input.SetMouseButton(0, false);
            Engine.Step();
            // The physics engine's part: the flick zone's trigger messages as belt items come in and go out
            Collider2D touching = Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c != zone && c.IsTouching(zone));
            if (touching != inZone)
            {
                if (inZone != null) flick.SendMessage("OnTriggerExit2D", inZone);
                if (touching != null) flick.SendMessage("OnTriggerEnter2D", touching);
                inZone = touching;
                bool isGlump = touching != null && touching.GetComponent<GlumpView>() != null;
                // every food but the third is flicked, and the first glump; as the first food goes a flick at nothing,
                // as the second goes a tap over the exit button (no flick)
                if (touching != null && (isGlump ? ++glumps == 1 : ++foods != 3)) Tap(300f);
                else if (touching == null && foods <= 2 && glumps == 0) Tap(foods == 1 ? 300f : 720f);
            }
            foreach (AnimationEventReciever text in minigame.GetComponentsInChildren<AnimationEventReciever>()) text.OnAnimationEvent("Complete");
            if (machine.GetComponent<Animator>().SetTriggers.Contains("End")) machine.GetComponent<AnimationEventReciever>().OnAnimationEvent("EndLoop");
        }
        Engine.Step();

        Assert.Equal((6, 2), (foods, glumps));
        Assert.Equal(5f / 6 - 0.01f - 0.05f, result.Value, 4);
        Assert.Empty(Object.FindObjectsOfType<FlickNMixFoodView>());
        Text feedback = minigame.GetComponentInChildren<FlickNMixAnimatedText>().GetComponentInChildren<Text>();
        Assert.Equal("Good!", feedback.text);
        Assert.Equal(Color.yellow, feedback.color);
    }

    [Fact]
    public void ARecipeKeepsOnlyABetterStarRatingAndItsStarsArePersisted()
    {
        GameHost.BootstrapBehindTheLicence();
        GameModel gameModel = new GameModel();
        List<RecipeModel> recipes = LoadRecipes(gameModel);
        FlickNMixPersistance persistance = new FlickNMixPersistance(recipes);

        Assert.True(recipes[0].SetStarRating(2));
        Assert.False(recipes[0].SetStarRating(1));
        persistance.PersistStars();
        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();

        List<RecipeModel> reloaded = LoadRecipes(gameModel);
        Assert.Equal(2, reloaded[0].starsObtained);
        Assert.Equal(0, reloaded[1].starsObtained);
    }

    private static void Tap(float y)
    {
        Input.mousePosition = new Vector3(300f, y, 0f);
        Input.SetMouseButton(0, true);
    }

    // As FlickNMixGameController.LoadRecipes reads them
    private static List<RecipeModel> LoadRecipes(GameModel gameModel)
    {
        List<RecipeModel> recipes = new List<RecipeModel>();
        Dictionary<int, int> stars = new FlickNMixPersistance(recipes).LoadPersistedStars();
        JSONArray recipesArray = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("flicknmix-recipes"))["recipes"].AsArray;
        for (int i = 0; i < recipesArray.Count; i++) recipes.Add(RecipeModel.Deserialise(recipesArray[i], gameModel.InventoryModel, stars));
        return recipes;
    }

    // Behind the licence, with the "glumps" bundle downloaded as the controller's setup task does
    private static GameModel GameModelWithGlumps()
    {
        string bundle = Directory.CreateDirectory(Path.Combine(GameHost.Server.BundleFolder, "glumps")).FullName;
        File.WriteAllText(Path.Combine(bundle, "manifest.json"), "{}");
        foreach (string glump in new[] { "fishlips", "sweettooth", "bigbadbill" })
            Prefab("glumps", glump + "_baked", prefab => prefab.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f));
        GameHost.BootstrapBehindTheLicence();
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadIndividualBundle(AssetBundleType.MOSHLING, "glumps", () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 400));
        return new GameModel();
    }

    // The minigame's part of the FlickNMix scene: belts, flick spot nine steps down the belt, texts, machine and sounds
    private static FlickNMixMiniGame BuildMinigame(out FlickNMixSoundEffects sound)
    {
        GameObject root = Root("Minigame");
        FlickNMixMiniGame minigame = root.AddComponent<FlickNMixMiniGame>();
        GameObject spawn = Child(root, "ItemSpawn", false);
        spawn.transform.position = new Vector3(-6f, 0f, 0f);
        GameObject flickSpot = Child(root, "FlickSpot", false);
        flickSpot.transform.position = new Vector3(-6f + 9 * 1.45f, 0f, 0f);
        flickSpot.AddComponent<BoxCollider2D>().isTrigger = true;
        FlickNMixFlickController flick = flickSpot.AddComponent<FlickNMixFlickController>();
        Set(flick, "_flickAnimator", Add<Animator>(flickSpot, "Hand"));
        Set(flick, "_glumpAnimator", Add<Animator>(flickSpot, "GlumpSplat"));
        Set(flick, "_target", Child(flickSpot, "Target", false).transform);
        Set(flick, "_glumpRenderer", Add<SpriteRenderer>(flickSpot, "GlumpThumbnail"));
        GameObject texts = Child(root, "Texts");
        FlickNMixTextController textController = texts.AddComponent<FlickNMixTextController>();
        FlickNMixAnimatedText[] animatedTexts = new FlickNMixAnimatedText[2];
        for (int i = 0; i < animatedTexts.Length; i++)
        {
            GameObject text = Child(texts, "Text" + i);
            animatedTexts[i] = text.AddComponent<FlickNMixAnimatedText>();
            Set(animatedTexts[i], "_feedbackTextLabel", Add<Text>(text, "Label"));
            Set(animatedTexts[i], "_textAnimator", text.AddComponent<Animator>());
            Set(animatedTexts[i], "_animationEventReceiver", text.AddComponent<AnimationEventReciever>());
        }
        Set(textController, "_animatedTextInstances", animatedTexts);
        GameObject machine = Child(root, "Machine", false);
        machine.AddComponent<AnimationEventReciever>();
        Set(minigame, "_mainBeltIndicators", Child(root, "MainBelt", false).transform);
        Set(minigame, "_smallBeltIndicators", Child(root, "SmallBelt", false).transform);
        Set(minigame, "_flickController", flick);
        Set(minigame, "_textController", textController);
        Set(minigame, "_itemSpawn", spawn.transform);
        Set(minigame, "_machineAnimator", machine.AddComponent<Animator>());
        Set(minigame, "_liquidAnimator", Add<Animator>(machine, "Liquid"));
        // FlickNMixGameController.UpdateArea's part, each frame
        root.AddComponent<AreaUpdate>().minigame = minigame;

        GameObject sounds = Root("Sounds");
        sound = sounds.AddComponent<FlickNMixSoundEffects>();
        foreach (string clip in new[] { "_recipeScreenMusic", "_conveyorBeltSound", "_flickSound", "_splatSound", "_recipeSuccessSound", "_recipeFailedSound", "_perfectHitSound" })
            Set(sound, clip, new AudioClip { name = clip.TrimStart('_') });
        Set(sound, "_starUnlockedSounds", new[] { new AudioClip { name = "star1" }, new AudioClip { name = "star2" }, new AudioClip { name = "star3" } });
        Activate(sounds);
        return minigame;
    }

    private class AreaUpdate : MonoBehaviour
    {
        public FlickNMixMiniGame minigame;

        private void Update()
        {
            minigame.UpdateGame();
        }
    }
}
