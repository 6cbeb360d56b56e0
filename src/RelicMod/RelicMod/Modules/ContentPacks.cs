/*
 * Collects the mod's content in static lists that the other modules fill, then hands it to the
 * game's ContentManager as a single content pack. Initialize only subscribes; when the game raises
 * collectContentPackProviders the instance adds itself as a provider, LoadStaticContentAsync
 * copies every list into contentPack, and GenerateContentPackAsync copies that pack into the
 * game's output. Registration in the lists must be finished before loading starts.
 */
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RelicMod.Modules
{
    internal class ContentPacks : IContentPackProvider
    {
        internal ContentPack contentPack = new ContentPack();
        /// <summary>
        /// The pack identifier is the plug-in's unique id, so it stays the same on every run.
        /// </summary>
        public string identifier => RelicPlugin.MODUID;

        internal static List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static List<GameObject> masterPrefabs = new List<GameObject>();
        internal static List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static List<SkillDef> skillDefs = new List<SkillDef>();
        internal static List<BuffDef> buffDefs = new List<BuffDef>();
        internal static List<Type> entityStates = new List<Type>();

        public void Initialize()
        {
            // Nothing is added yet; the provider joins only when the ContentManager raises this
            // event, so Initialize has to run before content loading begins.
            ContentManager.collectContentPackProviders += ContentManager_collectContentPackProviders;
        }

        private void ContentManager_collectContentPackProviders(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // ToArray takes a snapshot of each list, so anything added to the static lists after
            // this point never reaches the pack.
            contentPack.bodyPrefabs.Add(bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(survivorDefs.ToArray());
            contentPack.skillFamilies.Add(skillFamilies.ToArray());
            contentPack.skillDefs.Add(skillDefs.ToArray());
            contentPack.buffDefs.Add(buffDefs.ToArray());
            contentPack.entityStateTypes.Add(entityStates.ToArray());
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // The game receives a copy of contentPack; the pack built above stays with this
            // instance.
            ContentPack.Copy(contentPack, args.output);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }
    }
}
