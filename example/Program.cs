// Plays the game and BepInEx, as far as the plug-in needs them.
using System;
using GuntankCommando;
using RoR2;
using UnityEngine;

public static class Game
{
    // Commando: a model with one default skin and rendererCount renderers
    public static GameObject CommandoBody(int rendererCount)
    {
        // The model sits in a separate object that the body reaches only through
        // ModelLocator.modelTransform.
        var body = new GameObject("CommandoBody");
        var model = new GameObject("Model");
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        model.AddComponent<ModelSkinController>().skins = [new SkinDef { name = "skinCommandoDefault", nameToken = "DEFAULT_SKIN" }];
        // Renderers are numbered from 1, so 7 gives Renderer1 to Renderer7, each parented under
        // the model so that GetComponentsInChildren on it finds them.
        for (var i = 1; i <= rendererCount; i++)
        {
            var child = new GameObject("Renderer" + i);
            child.AddComponent<Renderer>();
            child.transform.SetParent(model.transform);
        }
        return body;
    }

    public static void Main()
    {
        // Commando comes second, after Huntress, which is why the loop below reads
        // BodyCatalog.skins[1].
        BodyCatalog.SetBodyPrefabs([new GameObject("HuntressBody"), CommandoBody(7)]);
        // In this stub engine, AddComponent sends Start to the plug-in at once.
        new GameObject("BepInEx_Manager").AddComponent<GuntankCommandoPlugin>();
        BodyCatalog.availability.MakeAvailable();
        var language = new Language();
        // LoadStrings runs after the plug-in is in place, so the plug-in's string for its skin is
        // added here.
        language.LoadStrings();

        foreach (var skin in BodyCatalog.skins[1])
        {
            Console.WriteLine($"{skin.name}: {language.GetLocalizedStringByToken(skin.nameToken)}");
            // A skin that sets no renderer infos or mesh replacements, such as the default one
            // above, leaves them null, hence ?? [].
            foreach (var info in skin.rendererInfos ?? [])
            {
                Console.WriteLine($"  {info.renderer.name}: {info.defaultMaterial.name}, {info.defaultMaterial.shader.name}");
            }
            foreach (var replacement in skin.meshReplacements ?? [])
            {
                // A replacement can have no mesh, which is printed as none.
                Console.WriteLine($"  {replacement.renderer.name} mesh: {replacement.mesh?.name ?? "none"}");
            }
        }
    }
}
