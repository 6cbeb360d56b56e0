using RoR2;
using UnityEngine;

namespace RelicMod.Modules
{
    internal static class ItemDisplays
    {
        // With no display art the rule set holds no rules: items show on Relic's model as nothing.
        internal static ItemDisplayRuleSet itemDisplayRuleSet;

        internal static void PopulateDisplays()
        {
            itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            itemDisplayRuleSet.name = "idrsRelic";
        }

        internal static void SetItemDisplays(GameObject bodyPrefab)
        {
            bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet = itemDisplayRuleSet;
        }
    }
}
