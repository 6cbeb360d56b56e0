/*
 * Checks RelicMod end to end against the simulated game. One static setup loads the plug-in and
 * its content once. Each test then clears the scene, spawns Relic facing +z with a Commando target
 * ahead, fires skills through the skill locator and advances fixed ticks. Results are read from
 * the target's health, from the state each of Relic's three state machines holds, and from the
 * projectiles found in the scene. All tests share the loaded content and the static skill and buff
 * definitions, and one test runs the example program as a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using EntityStates;
using RelicMod;
using RelicMod.Modules;
using RelicMod.Modules.Components;
using RelicMod.Modules.Enemies;
using RelicMod.Modules.Survivors;
using RelicMod.SkillStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

public class RelicTests
{
    /// <summary>
    /// The config folder is deleted before loading so that the plug-in writes its default config,
    /// which the first test reads back. The Starstorm2 entry must be in the plug-in list before
    /// Load because that test expects the plug-in to report Starstorm2 as installed. No scepter
    /// entry is added, so that one stays false.
    /// </summary>
    static RelicTests()
    {
        if (Directory.Exists(Paths.ConfigPath)) Directory.Delete(Paths.ConfigPath, true);
        Chainloader.PluginInfos["com.TeamMoonstorm.Starstorm2"] = new PluginInfo();
        Game.Load<RelicPlugin>();
        Game.Tick();
    }

    /// <summary>
    /// Every call destroys the whole scene first, so each test starts with only these two bodies.
    /// The target's health is raised to 10000 so that no hit kills it, and damage dealt is then
    /// 10000 minus its health. The final tick lets the new objects run once before the test acts.
    /// </summary>
    static (CharacterBody relic, HealthComponent target) Spawn(float targetDistance = 20f, Vector3 at = default)
    {
        Game.Clear();
        CharacterBody relic = Game.Spawn(RelicSurvivor.bodyPrefab, at, Vector3.forward, TeamIndex.Player);
        GameObject targetPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
        HealthComponent target = Game.Spawn(targetPrefab, at + new Vector3(0f, 0f, targetDistance), -Vector3.forward, TeamIndex.Monster).GetComponent<HealthComponent>();
        target.health = 10000f;
        Game.Tick();
        return (relic, target);
    }

    /// <summary>
    /// The condition is checked only after each tick and never before the first, so a condition
    /// that already holds still costs one tick. After maxTicks ticks without it the result is
    /// false.
    /// </summary>
    static bool TickUntil(Func<bool> condition, int maxTicks = 600)
    {
        for (int i = 0; i < maxTicks; i++)
        {
            Game.Tick();
            if (condition()) return true;
        }
        return false;
    }

    /// <summary>
    /// Machine indexes follow the order the first test asserts: 0 is Body, 1 is Weapon and 2 is
    /// Dash.
    /// </summary>
    static EntityState State(CharacterBody relic, int machine) => relic.GetComponents<EntityStateMachine>()[machine].state;

    [Fact]
    public void LoadReadsTheConfigAndHandsRelicItsSkillsProjectilesAndEnemyToTheGame()
    {
        // This is the file the static constructor left the plug-in to write, so these are its
        // default values.
        string config = File.ReadAllText(Path.Combine(Paths.ConfigPath, RelicPlugin.MODUID + ".cfg"));
        Assert.Contains("RelicEnemy = True", config);
        Assert.Contains("RelicEarlygameEnabled = False", config);
        Assert.Contains("DiscThrowDamage = 1.5", config);
        Assert.True(RelicPlugin.starstormInstalled);
        Assert.False(RelicPlugin.scepterInstalled);

        SurvivorDef survivor = Assert.Single(ContentManager.survivorDefs);
        Assert.Equal("Relic", Language.GetString(survivor.displayNameToken));
        GameObject body = survivor.bodyPrefab;
        Assert.Contains(body, ContentManager.bodyPrefabs);
        Assert.Equal(new[] { "Body", "Weapon", "Dash" }, body.GetComponents<EntityStateMachine>().Select(m => m.customName));
        Assert.NotNull(body.GetComponent<GlaiveSkillComponent>());
        SkillLocator skills = body.GetComponent<SkillLocator>();
        Type[] States(GenericSkill skill) => skill.skillFamily.variants.Select(v => v.skillDef.activationState.stateType).ToArray();
        Assert.Equal(new[] { typeof(DiscThrow) }, States(skills.primary));
        Assert.Equal(new[] { typeof(GlaiveThrow), typeof(BoomerangThrow) }, States(skills.secondary));
        Assert.Equal(new[] { typeof(MagnetDash) }, States(skills.utility));
        Assert.Equal(new[] { typeof(BulletCatch) }, States(skills.special));
        Assert.Equal("Dash", skills.utility.skillFamily.variants[0].skillDef.activationStateMachineName);
        Assert.Equal(typeof(BombDiscThrow), RelicSurvivor.throwBombGlaiveSkillDef.activationState.stateType);
        Assert.Contains(RelicSurvivor.throwBombGlaiveSkillDef, ContentManager.skillDefs);
        // GetString returning the token unchanged would mean there is no text for it, so every
        // skill definition's name must have one.
        Assert.All(ContentManager.skillDefs, s => Assert.NotEqual(s.skillNameToken, Language.GetString(s.skillNameToken)));
        Assert.Contains(typeof(Glaive2CatchState), ContentManager.entityStateTypes);

        Assert.Contains(Buffs.discBuff, ContentManager.buffDefs);
        Assert.NotNull(Projectiles.glaivePrefab.GetComponent<GlaiveComponent>());
        Assert.NotNull(Projectiles.bombGlaivePrefab.GetComponent<Glaive2Component>());
        Assert.NotNull(Projectiles.rangPrefab.GetComponent<BoomerangComponent>());
        // Equal compares in order, so the three projectile prefabs must be registered in exactly
        // this sequence.
        Assert.Equal(new[] { Projectiles.glaivePrefab, Projectiles.bombGlaivePrefab, Projectiles.rangPrefab }, ContentManager.projectilePrefabs);

        CharacterMaster enemy = Assert.Single(ContentManager.masterPrefabs).GetComponent<CharacterMaster>();
        Assert.Same(RelicEnemy.bodyPrefab, enemy.bodyPrefab);
        Assert.Equal(TeamIndex.Monster, enemy.teamIndex);
        foreach (GameObject prefab in new[] { body, RelicEnemy.bodyPrefab })
            Assert.Same(ItemDisplays.itemDisplayRuleSet, prefab.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet);

        (_, HealthComponent target) = Spawn();
        // A plain 25-point hit must come off exactly, taking 10000 to 9975, and the damage checks
        // in later tests rely on that.
        target.TakeDamage(new DamageInfo { damage = 25f });
        Assert.Equal(9975f, target.health);
    }

    [Fact]
    public void TheExampleMakesNoEnemyWhenTheConfigSaysSo()
    {
        // The example reads its config from BepInEx/config under its working directory, so a
        // temporary folder with its own file keeps this run apart from the shared config. With
        // RelicEnemy off there is no master prefab, and the example falls back to the Commando
        // body as its target.
        string folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(folder, "BepInEx", "config", RelicPlugin.MODUID + ".cfg"), "RelicEnemy = false\n");
        ProcessStartInfo start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\"") { WorkingDirectory = folder, RedirectStandardOutput = true };
        using Process example = Process.Start(start);
        string output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        Directory.Delete(folder, true);

        Assert.Contains("Survivor: Relic (RelicBody)", output);
        Assert.Contains("Enemy: none", output);
        Assert.Contains("target CommandoBody", output);
    }

    [Fact]
    public void DiscThrowFiresTwoShotsWithFalloffAndTheDiscBuffDoublesThemAtDoubleRangeOnce()
    {
        (CharacterBody relic, HealthComponent target) = Spawn(10f);
        // This is one shot's full damage. At 10 m both shots land without falloff, so health drops
        // by exactly twice this.
        float shot = DiscThrow.damageCoefficient * relic.damage;
        relic.GetComponent<SkillLocator>().primary.ExecuteIfReady();
        Game.Tick(90);
        Assert.Equal(10000f - 2 * shot, target.health, 3);

        (relic, target) = Spawn(40f);
        relic.GetComponent<SkillLocator>().primary.ExecuteIfReady();
        Game.Tick(90);
        // At 40 m falloff cuts the total to no less than one shot's worth and at least one point
        // under two.
        Assert.InRange(10000f - target.health, shot, 2 * shot - 1f);

        (relic, target) = Spawn(300f);
        relic.GetComponent<SkillLocator>().primary.ExecuteIfReady();
        Game.Tick(90);
        // At 300 m the discs deal nothing.
        Assert.Equal(10000f, target.health);

        // With the buff the same 300 m throw deals four full shots, and that one throw uses the
        // buff up.
        relic.AddTimedBuff(Buffs.discBuff, 5f);
        relic.GetComponent<SkillLocator>().primary.ExecuteIfReady();
        Game.Tick(90);
        Assert.Equal(10000f - 4 * shot, target.health, 3);
        Assert.False(relic.HasBuff(Buffs.discBuff));
    }

    [Fact]
    public void GlaiveThrowBlastsTheTargetIsCaughtAndLendsTheBombGlaiveUntilTheOverrideEnds()
    {
        (CharacterBody relic, HealthComponent target) = Spawn();
        GenericSkill secondary = relic.GetComponent<SkillLocator>().secondary;
        Assert.True(secondary.ExecuteIfReady());
        // Twenty ticks in, the throw has granted the disc buff and lifted Relic off the ground.
        Game.Tick(20);
        Assert.True(relic.HasBuff(Buffs.discBuff));
        Assert.False(relic.GetComponent<CharacterMotor>().isGrounded);

        // The Body machine entering the catch state marks the glaive's return, and by then the
        // target has taken exactly one GlaiveThrow hit.
        Assert.True(TickUntil(() => State(relic, 0) is GlaiveCatchState));
        Assert.Equal(10000f - GlaiveThrow.damageCoefficient * relic.damage, target.health, 3);
        // One more tick destroys the caught glaive and leaves the secondary overridden by the bomb
        // glaive with a single stock.
        Game.Tick();
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<GlaiveComponent>());
        Assert.Same(RelicSurvivor.throwBombGlaiveSkillDef, secondary.skillDef);
        Assert.Equal(1, secondary.stock);

        // This waits just past the override, about 250 ticks plus one for a 5 s duration at a 0.02
        // s step. Afterwards GlaiveThrow is back with no stock, so it cannot fire, and the Weapon
        // machine returns to Idle.
        Game.Tick((int)(relic.GetComponent<GlaiveSkillComponent>().overrideDuration / Time.fixedDeltaTime) + 1);
        Assert.Equal(typeof(GlaiveThrow), secondary.skillDef.activationState.stateType);
        Assert.Equal(0, secondary.stock);
        Assert.False(secondary.ExecuteIfReady());
        Game.Tick();
        Assert.IsType<Idle>(State(relic, 1));
    }

    [Fact]
    public void BombGlaiveEndsTheOverridePushesRelicBackBurstsOnImpactAndIsCaught()
    {
        (CharacterBody relic, HealthComponent target) = Spawn();
        GenericSkill secondary = relic.GetComponent<SkillLocator>().secondary;
        // Setting the override directly gives the bomb glaive without a first throw. Firing it
        // ends the override at once, so the secondary already shows GlaiveThrow one tick later.
        relic.GetComponent<GlaiveSkillComponent>().SetSkillOverride();
        Assert.True(secondary.ExecuteIfReady());
        Game.Tick();
        Assert.IsType<BombDiscThrow>(State(relic, 1));
        Assert.Equal(typeof(GlaiveThrow), secondary.skillDef.activationState.stateType);

        // The bomb glaive's hit equals BombDiscThrow's coefficient times Relic's damage. The throw
        // has also pushed Relic more than 1 m behind its start at z = 0.
        Assert.True(TickUntil(() => State(relic, 0) is Glaive2CatchState));
        Assert.Equal(10000f - BombDiscThrow.damageCoefficient * relic.damage, target.health, 3);
        Assert.True(relic.transform.position.z < -1f);
        Game.Tick();
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Glaive2Component>());
    }

    [Fact]
    public void BoomerangsSpreadAboutTheAimMeetAheadBlastAndAreCaught()
    {
        (CharacterBody relic, HealthComponent target) = Spawn();
        GenericSkill secondary = relic.GetComponent<SkillLocator>().secondary;
        // Variant 1 of the secondary family is BoomerangThrow, as the first test asserts.
        secondary.SetBaseSkill(secondary.skillFamily.variants[1].skillDef);
        Assert.True(secondary.ExecuteIfReady());
        Assert.True(TickUntil(() => UnityEngine.Object.FindObjectsOfType<BoomerangComponent>().Length == 2));
        Transform[] rangs = UnityEngine.Object.FindObjectsOfType<BoomerangComponent>().Select(b => b.transform).ToArray();
        // The two boomerangs leave at mirrored angles: the first one's forward x is the sine of
        // projectileAngle, and the second's is its negative.
        Assert.Equal(Math.Sin(BoomerangThrow.projectileAngle * Mathf.Deg2Rad), rangs[0].forward.x, 3);
        Assert.Equal(-rangs[0].forward.x, rangs[1].forward.x, 3);

        // Their paths cross beyond the target, which stands 20 m ahead, where the two come within
        // 1 m of each other.
        Assert.True(TickUntil(() => rangs[0].position.z > 20f && Vector3.Distance(rangs[0].position, rangs[1].position) < 1f));
        Assert.True(TickUntil(() => State(relic, 0) is BoomerangCatchState));
        Assert.True(TickUntil(() => UnityEngine.Object.FindObjectsOfType<BoomerangComponent>().Length == 0, 10));
        // Damage arrives in intervals of a tenth of the throw's coefficient times damage. The
        // total must therefore be a whole number of those intervals, and at least two of them.
        float shareOfEachInterval = BoomerangThrow.damageCoefficient * relic.damage * 0.1f;
        float dealt = 10000f - target.health;
        Assert.True(dealt >= 2 * shareOfEachInterval);
        Assert.Equal(Math.Round(dealt / shareOfEachInterval), dealt / shareOfEachInterval, 3);
    }

    /// <summary>
    /// Both boomerangs are thrown, and one more tick runs after both exist before they are returned
    /// while still in flight.
    /// </summary>
    static BoomerangComponent[] ThrowBoomerangs(CharacterBody relic)
    {
        GenericSkill secondary = relic.GetComponent<SkillLocator>().secondary;
        secondary.SetBaseSkill(secondary.skillFamily.variants[1].skillDef);
        secondary.ExecuteIfReady();
        TickUntil(() => UnityEngine.Object.FindObjectsOfType<BoomerangComponent>().Length == 2);
        Game.Tick();
        return UnityEngine.Object.FindObjectsOfType<BoomerangComponent>();
    }

    [Fact]
    public void BoomerangsFlyTheSameArcWhereverRelicStands()
    {
        // Both reaches are measured from where Relic stood, so equal values within 0.1 m show that
        // the arc does not depend on world position.
        Assert.Equal(FarthestReach(Vector3.zero), FarthestReach(new Vector3(100f, 0f, 0f)), 1);
    }

    static float FarthestReach(Vector3 at)
    {
        (CharacterBody relic, _) = Spawn(20f, at);
        BoomerangComponent rang = ThrowBoomerangs(relic)[0];
        float farthest = 0f;
        // The loop ends when the boomerang is destroyed, and the assertion below requires that to
        // happen within 600 ticks.
        for (int i = 0; rang && i < 600; i++)
        {
            farthest = Math.Max(farthest, Vector3.Distance(rang.transform.position, at));
            Game.Tick();
        }
        Assert.False(rang);
        return farthest;
    }

    [Fact]
    public void GlaivesAndBoomerangsWhoseThrowerIsGoneAreDestroyed()
    {
        // Each entry throws one kind of projectile: the glaive, the bomb glaive through a direct
        // override, and the two boomerangs.
        foreach (Action<CharacterBody> throwIt in new Action<CharacterBody>[]
        {
            relic => relic.GetComponent<SkillLocator>().secondary.ExecuteIfReady(),
            relic => { relic.GetComponent<GlaiveSkillComponent>().SetSkillOverride(); relic.GetComponent<SkillLocator>().secondary.ExecuteIfReady(); },
            relic => ThrowBoomerangs(relic),
        })
        {
            (CharacterBody relic, _) = Spawn();
            throwIt(relic);
            Assert.True(TickUntil(() => UnityEngine.Object.FindObjectsOfType<ProjectileController>().Length > 0));
            // Two ticks after Relic is destroyed, no projectile of any kind may remain.
            UnityEngine.Object.Destroy(relic.gameObject);
            Game.Tick(2);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ProjectileController>());
        }
    }

    [Fact]
    public void BulletCatchTurnsOnTheColliderOfABoomerangInRange()
    {
        (CharacterBody relic, _) = Spawn();
        BoomerangComponent[] rangs = ThrowBoomerangs(relic);
        // Boomerangs fly with their colliders off until BulletCatch reaches them.
        Assert.All(rangs, b => Assert.False(b.GetComponent<SphereCollider>().enabled));

        Assert.True(relic.GetComponent<SkillLocator>().special.ExecuteIfReady());
        Game.Tick(2);
        Assert.IsType<BulletCatch>(State(relic, 1));
        Assert.All(rangs, b => Assert.True(b.GetComponent<SphereCollider>().enabled));
    }

    [Fact]
    public void ABoomerangOutOfBulletCatchRangeKeepsItsColliderOff()
    {
        (CharacterBody relic, _) = Spawn();
        BoomerangComponent[] rangs = ThrowBoomerangs(relic);
        // Relic stands at the origin, so the boomerang's distance from it is its position's
        // magnitude. This waits until the boomerang is more than 2 m past BulletCatch.range.
        TickUntil(() => rangs[0].transform.position.magnitude > BulletCatch.range + 2f);

        Assert.True(relic.GetComponent<SkillLocator>().special.ExecuteIfReady());
        // The colliders are checked only after the Weapon machine has left BulletCatch, so the
        // skill has run its full course.
        Assert.True(TickUntil(() => !(State(relic, 1) is BulletCatch)));
        Assert.All(rangs, b => Assert.False(b.GetComponent<SphereCollider>().enabled));
    }

    [Fact]
    public void MagnetDashPullsTheGlaiveHomeAndAnAirCatchEndsTheDashWithABoostAndHop()
    {
        (CharacterBody relic, HealthComponent target) = Spawn(40f);
        // The target stands at 40 m so the glaive is still outbound when it is pulled home. The
        // final health check confirms it never hits.
        SkillLocator skills = relic.GetComponent<SkillLocator>();
        skills.secondary.ExecuteIfReady();
        // This waits until a glaive is more than 15 m out before dashing.
        Assert.True(TickUntil(() => UnityEngine.Object.FindObjectsOfType<GlaiveComponent>().Any(g => g.transform.position.z > 15f)));
        GlaiveComponent glaive = UnityEngine.Object.FindObjectsOfType<GlaiveComponent>()[0];

        Assert.True(skills.utility.ExecuteIfReady());
        Game.Tick();
        // The dash runs on the Dash machine, which is index 2.
        Assert.IsType<MagnetDash>(State(relic, 2));
        Game.Tick();
        // One tick into the dash, the glaive already points back at Relic and Relic has moved more
        // than 0.3 m forward.
        Assert.True(glaive.transform.forward.z < -0.9f);
        Assert.True(relic.transform.position.z > 0.3f);

        // The glaive is caught within 10 ticks while Relic is airborne. The catch ends the dash,
        // returning the Dash machine to Idle, and leaves Relic moving forward faster than the dash
        // speed with an upward velocity of at least 9. It also grants the bomb glaive, just as a
        // plain catch does.
        Assert.True(TickUntil(() => State(relic, 0) is GlaiveCatchState, 10));
        CharacterMotor motor = relic.GetComponent<CharacterMotor>();
        Assert.False(motor.isGrounded);
        Assert.IsType<Idle>(State(relic, 2));
        Assert.True(motor.velocity.z > relic.moveSpeed * MagnetDash.speedCoefficient);
        Assert.True(motor.velocity.y >= 9f);
        Assert.Same(RelicSurvivor.throwBombGlaiveSkillDef, skills.secondary.skillDef);
        Assert.Equal(10000f, target.health);
    }
}
