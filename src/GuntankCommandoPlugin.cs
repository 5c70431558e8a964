/*
 * Loads an asset bundle embedded in the assembly, gives one bundled material a shader loaded from
 * the game, adds a display string for a new skin token, and, once the body catalog is ready,
 * builds a skin for the CommandoBody model and appends it to that model's skin list. Start must
 * fill the static bundle field first, because both the shader swap and the skin building read from
 * it. While the skin is created, SkinDef's Awake is hooked with an empty method and is unhooked
 * afterwards. Each group of skin fields is set through TryCatchThrow, so a failure is logged with
 * the name of that group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace GuntankCommando
{
    [BepInPlugin("com.MelbeLix.GuntankCommando", "Guntank Commando", "1.0.0")]
    public class GuntankCommandoPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set once in Start and read by every later asset load; it stays null until Start runs.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Keeps a reference to each material whose shader was replaced.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();
        internal static GuntankCommandoPlugin Instance { get; private set; }
        /// <summary>
        /// Null until Start assigns Instance, so logging through it before then dereferences null.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;
        
        private void Start()
        {
            Instance = this;

            // The using block disposes the resource stream as soon as LoadFromStream returns.
            using (Stream manifestResourceStream =
                   Assembly.GetExecutingAssembly().GetManifestResourceStream("GuntankCommando.melbelixguntankcommando"))
            {
                assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
            }

            // Defers building the skin until the body catalog is ready, because FindBodyPrefab and
            // BodyCatalog.skins depend on it.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // The cast to an Action taking (orig, self) gives the hook the shape that
            // HookEndpointManager expects for the instance method LoadStrings.
            HookEndpointManager.Add(typeof(Language).GetMethod(nameof(Language.LoadStrings)), (Action<Action<Language>, Language>)LanguageLoadStrings);
            
            // Runs after the bundle is loaded, because the materials come from assetBundle.
            ReplaceShaders();
        }

        private static void ReplaceShaders()
        {
            // Load shader from RoR2
            // Replace shaders of listed materials with that shader
            LoadMaterialsWithReplacedShader(
                "RoR2/Base/Shaders/HGStandard.shader",
                "Assets/GuntankMod/Skin/guntankMat.mat"
            );
        }
        
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the shader is loaded, so the loop below gets a loaded
            // shader.
            var materialShader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (var materialPath in materialPaths)
            {
                var material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = materialShader;

                materialsWithRoRShader.Add(material);
            }
        }

        /// <summary>
        /// Runs the game's own string loading first, then adds the skin's token to that same
        /// language.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig.Invoke(self);
            
            // The token must match nameToken on the SkinDef so that the skin's name resolves to
            // this text.
            self.SetStringByToken("MELBELIX_SKIN_GUNTANKSKIN_NAME", // Do not change this line
                "Guntank");
            
        }

        /// <summary>
        /// Never calls orig, so while this hook is attached the body of SkinDef.Awake does not run.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {

        }

        private static void BodyCatalogInit()
        {
            // Awake is a non-public instance method, so these binding flags are needed to find it.
            var awake = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            HookEndpointManager.Add(awake, new Action<Action<SkinDef>, SkinDef>(Nothing));

            // ScriptableObject.CreateInstance for the new SkinDef runs inside this call, while
            // Awake is suppressed.
            AddCommandoBodyGuntankSkinSkin();
            
            // Detaches the hook so that SkinDefs created later run Awake normally.
            HookEndpointManager.Remove(awake, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        private static void AddCommandoBodyGuntankSkinSkin()
        {
            string bodyName = "CommandoBody";
            string skinName = "guntankSkin";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // The bool conversion is Unity's check, which also treats destroyed objects as
                // missing.
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin because \"" + bodyName +
                                        "\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName +
                                        "\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                // A null modelTransform throws here, and the general catch at the end of this
                // method logs it.
                GameObject modelObject = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName +
                                        "\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // The true argument includes inactive renderers, and the indexes 0, 3 and 6 used
                // below depend on this order.
                Renderer[] renderers = modelObject.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                TryCatchThrow("Icon", () =>
                {
                    skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\GuntankCommando\\Icons\\guntankSkinIcon.png");
                });

                skin.name = skinName;
                skin.nameToken = "MELBELIX_SKIN_GUNTANKSKIN_NAME"; // Do not change this line

                skin.rootObject = modelObject;

                TryCatchThrow("Base Skins", () =>
                {
                    // Uses the controller's first skin as the base; an empty skins array throws,
                    // and the error is reported as "Base Skins".
                    skin.baseSkins = new SkinDef[]
                    {
                        skinController.skins[0]
                    };
                });

                TryCatchThrow("Unlockable Name", () =>
                {
                    // FirstOrDefault leaves unlockableDef null when no unlockable is named
                    // "Guntank".
                    skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Guntank");
                });

                TryCatchThrow("Game Object Activations", () =>
                {
                    skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                });

                TryCatchThrow("Renderer Infos", () =>
                {
                    // renderers[6] needs at least seven renderers; with fewer, the
                    // IndexOutOfRangeException is reported as "Renderer Infos".
                    skin.rendererInfos = new CharacterModel.RendererInfo[]
                    {
                        new()
                        {
                            defaultMaterial = assetBundle.LoadAsset<Material>("Assets/GuntankMod/Skin/guntankMat.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false,
                            renderer = renderers[6]
                        }
                    };
                });

                TryCatchThrow("Mesh Replacements", () =>
                {
                    skin.meshReplacements = new SkinDef.MeshReplacement[]
                    {
                        new()
                        {
                            // The bundled mesh goes on renderer 6, while renderers 0 and 3 are
                            // each paired with a null mesh.
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\GuntankCommando\\Meshes\\RX-75-4 Guntank - Ren.mesh"),
                            renderer = renderers[6]
                        },
                        new()
                        {
                            mesh = null,
                            renderer = renderers[0]
                        },
                        new()
                        {
                            mesh = null,
                            renderer = renderers[3]
                        }
                    }; 
                });

                TryCatchThrow("Minion Skin Replacements", () =>
                {
                    skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                });

                TryCatchThrow("Projectile Ghost Replacements", () =>
                {
                    skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                });

                // Adds skin to existing skins
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                // For example, 4 existing skins become a length of 5, and the new skin goes into
                // index 4.
                skinController.skins[skinController.skins.Length - 1] = skin;
                // Stores the resized array in the catalog as well, because Array.Resize creates a
                // new array and the catalog would otherwise keep the old one.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (FieldException exception)
            {
                // Here the message is the label of the field group that failed, and InnerException
                // is the original error.
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName +
                                    "\"");
                InstanceLogger.LogWarning("Field causing issue: " + exception.Message);
                InstanceLogger.LogError(exception.InnerException);
            }
            catch (Exception exception)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName +
                                    "\"");
                InstanceLogger.LogError(exception);
            }
        }
        
        // Will turn any exception inside action into a FieldException, which includes the retrieved message
        private static void TryCatchThrow(string message, Action action)
        {
            try {
                // A null action does nothing, so no exception is thrown.
                action?.Invoke();
            } catch (Exception exception) {
                // Wraps any failure with the caller's label, so the outer catch can tell which
                // field group failed.
                throw new FieldException(message, exception);
            }
        }

        /// <summary>
        /// A private type, so the catch for FieldException only matches failures raised through
        /// TryCatchThrow.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }
    }
}
