// The host's part, as the game plays it around the mod: loads RelicPlugin as BepInEx would (its config under
// BepInEx/config here), lets the content load, spawns Relic and a target 20 m in front of her, then takes the
// arguments in order: a skill slot (primary, secondary, utility, special) is pressed, slot=N picks variant N of
// that slot, a number advances that many fixed ticks. It prints the states entered, the damage the target takes,
// and after each step where Relic is, the projectiles in flight and the target's health.
using System;
using System.Linq;
using RelicMod;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;

Game.Load<RelicPlugin>();
SurvivorDef survivor = ContentManager.survivorDefs[0];
Console.WriteLine($"Survivor: {Language.GetString(survivor.displayNameToken)} ({survivor.bodyPrefab.name})");
string[] slots = { "primary", "secondary", "utility", "special" };
GenericSkill Slot(SkillLocator locator, string slot) => (GenericSkill)typeof(SkillLocator).GetField(slot).GetValue(locator);
foreach (string slot in slots)
    Console.WriteLine($"  {slot}: {string.Join(" | ", Slot(survivor.bodyPrefab.GetComponent<SkillLocator>(), slot).skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken)))}");
CharacterMaster enemy = ContentManager.masterPrefabs.Select(m => m.GetComponent<CharacterMaster>()).FirstOrDefault();
Console.WriteLine(enemy ? $"Enemy: {Language.GetString(enemy.bodyPrefab.GetComponent<CharacterBody>().baseNameToken)} ({enemy.bodyPrefab.name})" : "Enemy: none");

CharacterBody relic = Game.Spawn(survivor.bodyPrefab, Vector3.zero, Vector3.forward, TeamIndex.Player);
GameObject targetPrefab = enemy ? enemy.bodyPrefab : Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
CharacterBody target = Game.Spawn(targetPrefab, new Vector3(0f, 0f, 20f), -Vector3.forward, TeamIndex.Monster);
HealthComponent targetHealth = target.GetComponent<HealthComponent>();
SkillLocator skills = relic.GetComponent<SkillLocator>();
EntityStateMachine[] machines = relic.GetComponents<EntityStateMachine>();
Console.WriteLine($"Spawned {relic.name} at {relic.transform.position} and target {target.name} at {target.transform.position}, health {targetHealth.health}");

foreach (string arg in args)
{
    if (int.TryParse(arg, out int ticks))
    {
        for (int i = 0; i < ticks; i++)
        {
            string[] before = machines.Select(m => m.state.GetType().Name).ToArray();
            float health = targetHealth.health;
            Game.Tick();
            for (int m = 0; m < machines.Length; m++)
                if (machines[m].state.GetType().Name != before[m]) Console.WriteLine($"  {Time.fixedTime:F2}s {machines[m].customName}: {machines[m].state.GetType().Name}");
            if (targetHealth.health != health)
                Console.WriteLine($"  {Time.fixedTime:F2}s target takes {health - targetHealth.health:0.##}, health {targetHealth.health:0.##}");
        }
        Console.WriteLine($"after {ticks} ticks ({Time.fixedTime:F2}s): Relic at {relic.transform.position}, target health {targetHealth.health:0.##}");
        foreach (ProjectileController p in UnityEngine.Object.FindObjectsOfType<ProjectileController>())
            Console.WriteLine($"  {p.name} at {p.transform.position}, collider {(p.GetComponent<SphereCollider>().enabled ? "on" : "off")}");
    }
    else if (arg.Contains('='))
    {
        string[] slotAndVariant = arg.Split('=');
        GenericSkill skill = Slot(skills, slotAndVariant[0]);
        skill.SetBaseSkill(skill.skillFamily.variants[int.Parse(slotAndVariant[1])].skillDef);
        Console.WriteLine($"{slotAndVariant[0]} is {Language.GetString(skill.skillDef.skillNameToken)}");
    }
    else
    {
        GenericSkill skill = Slot(skills, arg);
        string name = Language.GetString(skill.skillDef.skillNameToken);
        Console.WriteLine(skill.ExecuteIfReady() ? $"{arg}: {name}, stock left {skill.stock}" : $"{arg}: {name} not ready (stock {skill.stock})");
    }
}
