/*
 * His drawings and the development aids: his body staged with SharpDrawings on, whose drawings come
 * out with four times the pixels at the same size; the Hero look, which repaints no pixels and only
 * wears a copy of his material with the hero keyword; and ShowAnchors, whose crosses stand where a
 * recipe's layers start, for a moment.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Bonemaster.Boss;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.World;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Bonemaster.Tests;

[Collection("Engine")]
public sealed class LooksTests : IDisposable
{
    private readonly ConfigFile tuning;

    public LooksTests()
    {
        BossKit.Kit.Teardown();
        Engine.Reset();
        var dir = Path.Combine(Path.GetTempPath(), "bonemaster-looks-" + Guid.NewGuid().ToString("N"));
        tuning = new ConfigFile(Path.Combine(dir, "tuning.cfg"), false) { SaveOnConfigSet = false };
        Settings.Bind(new ConfigFile(Path.Combine(dir, "player.cfg"), false) { SaveOnConfigSet = false }, tuning);
    }

    public void Dispose()
    {
        Marks.On = null;
        BossKit.Kit.Teardown();
    }

    [Fact]
    public void WithSharpDrawingsOnHisDrawingsHaveFourTimesThePixelsAtTheSameSize()
    {
        Settings.Sharp.Value = true;
        var sheet = new Texture2D(8, 6, TextureFormat.RGBA32, false);
        sheet.SetPixels32(Enumerable.Repeat(new Color32(200, 120, 40, 255), 8 * 6).ToArray());
        var drawing = Sprite.Create(sheet, new Rect(0, 0, 8, 6), new Vector2(0.5f, 0f), 100f);
        drawing.name = "BH_glow";
        Shelf.Want("Bone Hunter", Body.SourceRooms);
        Engine.LoadScene(Body.SourceRooms[0], _ =>
        {
            var hunter = new GameObject("Bone Hunter");
            hunter.AddComponent<HealthManager>();
            hunter.AddComponent<PlayMakerFSM>().FsmName = "Control";
            var glow = new GameObject("Glow");
            glow.transform.SetParent(hunter.transform, false);
            glow.AddComponent<SpriteRenderer>().sprite = drawing;
        });
        Arena a = null;
        Engine.LoadScene("Memory_Ant_Queen", _ =>
        {
            a = new GameObject("Arena Bonemaster").AddComponent<Arena>();
            a.Wave = a.transform;
        });

        Body.Spawn(a);
        var drawn = a.Wave.Find("Bonemaster/Glow").GetComponent<SpriteRenderer>();
        for (var waited = 0; waited < 5000 && drawn.sprite == drawing; waited += 10)
        {
            Engine.Step();
            Thread.Sleep(10);
        }

        var sharp = drawn.sprite;
        Assert.Equal((32, 24), (sharp.texture.width, sharp.texture.height));
        Assert.Equal(drawing.bounds.size, sharp.bounds.size);
        Assert.Equal(drawing.bounds.center, sharp.bounds.center);
        Assert.Equal(new Color32(200, 120, 40, 255), (Color32)sharp.texture.GetPixels()[12 * 32 + 16]);
    }

    [Fact]
    public void TheHeroLookWearsACopyOfHisMaterialWithTheHeroKeywordAndKeepsHisSheet()
    {
        var sheet = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        var worn = new Material(Shader.Find("Sprites/Default")) { mainTexture = sheet };
        var collection = new GameObject("Sheet").AddComponent<tk2dSpriteCollectionData>();
        collection.materials = new[] { worn };
        collection.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = "BH_rest_side000", material = worn } };
        var body = new GameObject("Bonemaster");
        tk2dBaseSprite.AddComponent<tk2dSprite>(body, collection, 0);

        Shade.Apply(body, "Hero", false);
        Engine.Steps(3);

        var copy = body.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.NotSame(worn, copy);
        Assert.True(copy.IsKeywordEnabled("IS_HERO"));
        Assert.False(worn.IsKeywordEnabled("IS_HERO"));
        Assert.Same(sheet, copy.mainTexture);
    }

    [Fact]
    public void WithShowAnchorsOnACrossStandsWhereARecipeLayerStartsForAMoment()
    {
        Marks.Bind(tuning);
        tuning.Bind("9. Development", "ShowAnchors", false).Value = true;
        var anchor = new GameObject("Anchor");
        anchor.transform.position = new Vector3(10f, 5f, 0f);
        var recipe = JObject.Parse("{ \"layers\": [ { \"id\": \"probe\", \"kind\": \"jitter\", \"at\": [2, 1], \"until\": 0.1 } ] }");

        Recipe.PlayData(recipe, anchor.transform, false, "probe");
        // The marks' host, made during this frame, places its crosses from its first LateUpdate.
        Engine.Steps(2);

        var cross = Assert.Single(Resources.FindObjectsOfTypeAll<Marks>()).transform.Find("Mark recipe probe");
        Assert.True(cross.gameObject.activeSelf);
        // Its start point mirrored by his facing, one unit nearer.
        Assert.Equal(new Vector3(8f, 6f, -1f), cross.position);
        Engine.Steps(30);
        Assert.False(cross.gameObject.activeSelf);
    }
}
