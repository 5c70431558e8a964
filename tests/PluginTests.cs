/*
 * Runs the plug-in against the stub game and checks what it adds to Commando: a second skin built
 * on the default one, its localized name, its unlockable, and warnings with no new skin when the
 * body, model locator, skin controller or enough renderers are missing. Each test goes through
 * Run, which sends the console to a log, installs fresh body prefabs, makes the catalog available
 * and then adds the plug-in component, whose Start runs at once.
 */
using System;
using System.IO;
using System.Linq;
using GuntankCommando;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

// One class: the catalog, hooks and bundle are static
public class PluginTests
{
    // Sets up the game as the example does; gives the log
    private static string Run(params GameObject[] bodies)
    {
        var log = new StringWriter();
        Console.SetOut(log);
        BodyCatalog.SetBodyPrefabs(bodies);
        BodyCatalog.availability.MakeAvailable();
        new GameObject("BepInEx_Manager").AddComponent<GuntankCommandoPlugin>();
        return log.ToString();
    }

    [Fact]
    public void StartAddsTheSkin()
    {
        var body = Game.CommandoBody(7);
        Run(new GameObject("HuntressBody"), body);

        var model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
        var skins = model.GetComponent<ModelSkinController>().skins;
        var skin = skins[1];
        Assert.Equal(["skinCommandoDefault", "guntankSkin"], skins.Select(each => each.name));
        Assert.Same(skins, BodyCatalog.skins[1]);
        Assert.Equal("MELBELIX_SKIN_GUNTANKSKIN_NAME", skin.nameToken);
        Assert.Same(model, skin.rootObject);
        Assert.Equal([skins[0]], skin.baseSkins);
        Assert.NotNull(skin.icon);
        var info = Assert.Single(skin.rendererInfos);
        // Only Renderer7 gets the new material, loaded from the bundle by its path, with its
        // shader loaded by key through Addressables.
        Assert.Equal(["Renderer7", "Assets/GuntankMod/Skin/guntankMat.mat", "RoR2/Base/Shaders/HGStandard.shader"],
            [info.renderer.name, info.defaultMaterial.name, info.defaultMaterial.shader.name]);
        // Renderer7 gets a mesh, while Renderer1 and Renderer4 get a replacement with no mesh; the
        // bool cast relies on the stub's null test.
        Assert.Equal(["Renderer7 True", "Renderer1 False", "Renderer4 False"],
            skin.meshReplacements.Select(replacement => $"{replacement.renderer.name} {(bool)replacement.mesh}"));
    }

    [Fact]
    public void LoadStringsNamesTheSkin()
    {
        Run(Game.CommandoBody(7));
        var language = new Language();
        language.LoadStrings();
        Assert.Equal("Guntank", language.GetLocalizedStringByToken("MELBELIX_SKIN_GUNTANKSKIN_NAME"));
    }

    [Fact]
    public void SkinIsLockedBehindTheGuntankUnlockable()
    {
        var unlockable = new UnlockableDef { cachedName = "Guntank" };
        // A nameless unlockable comes first, so the test shows that the match is by cachedName and
        // not by position.
        ContentManager.unlockableDefs = [new UnlockableDef(), unlockable];
        Run(Game.CommandoBody(7));
        // Reset straight away, since the static array would otherwise reach the other tests.
        ContentManager.unlockableDefs = [];
        // Commando is the only body here, so its skins are at index 0, and the new skin follows
        // the default one.
        Assert.Same(unlockable, BodyCatalog.skins[0][1].unlockableDef);
    }

    [Fact]
    public void MissingPartsLogWarningsAndAddNoSkin()
    {
        Assert.Contains("doesn't exist", Run(new GameObject("HuntressBody")));
        Assert.Contains("\"ModelLocator\"", Run(new GameObject("CommandoBody")));
        var body = Game.CommandoBody(7);
        body.GetComponent<ModelLocator>().modelTransform = new GameObject("Model").transform;
        Assert.Contains("\"ModelSkinController\"", Run(body));
        // With six renderers there is no Renderer7 for the skin's renderer info, so the plug-in
        // warns about Renderer Infos and leaves only the default skin.
        body = Game.CommandoBody(6);
        Assert.Contains("Renderer Infos", Run(body));
        Assert.Single(body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins);
    }
}
