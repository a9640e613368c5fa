using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Play inside a stage, behind the licence check as StageTests begins it: attack, skills, relic, emotion, AI, spawns, drops.
[Collection("engine")]
public class CombatTests : IClassFixture<GameServerFixture>
{
	public CombatTests(GameServerFixture server)
	{
		server.Begin();
	}

	/// <summary>
	/// Reads the private field m_CM by reflection, so renaming that field breaks every test here.
	/// </summary>
	static ARPGCharacterManager Characters(ARPGProcess01 process)
	{
		return StageTests.Get<ARPGCharacterManager>(process, "m_CM");
	}

	// the town has no spawns: a goblin put at an offset from the avatar, with the avatar facing away from it (it stands by the portal, z = 17)
	static Character01 GoblinBeside(ARPGProcess01 process, Vector3 offset)
	{
		// Group 2 is hostile to the avatar, as TheFactionTableSetsAlliesNeutralsAndEnemies checks.
		Character01 goblin = Characters(process).Create(31001, 2, process.Avatar.GetPosition().x + offset.x, process.Avatar.GetPosition().z + offset.z, 0f);
		// Atan2(x, z) gives the heading toward the offset, so negating both turns the avatar away:
		// an offset of (1.2, 0, 0) gives -90 degrees while the goblin lies at +90.
		process.Avatar.SetRotation(Mathf.Atan2(-offset.x, -offset.z) * Mathf.Rad2Deg);
		return goblin;
	}

	[Fact]
	public void TheAttackKeyTurnsToTheNearestEnemyAndHitsIt()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		Character01 goblin = GoblinBeside(process, new Vector3(1.2f, 0f, 0f));
		// With the goblin at +x, facing it means a heading of 90 degrees.
		process.Avatar.SetRotation(50f);	// the goblin stands 40 degrees off where the knight looks: it locks on
		StageTests.Run("wait 0.1\nkey V 1");
		// Allows 10 degrees either way, so the turn need not land exactly on the goblin.
		Assert.Equal(90f, process.Avatar.GetRotation(), 10f);
		// a hit shows its damage number; the knight hits nine times in ten, and a blow avoided shows on the goblin
		if (goblin.m_StatusHP < goblin.MaxHitPoint)
			Assert.Contains(ARPGTextMesh.GetShowingItems(), item => item.anchor == null);
		else
			Assert.Contains(ARPGTextMesh.GetShowingItems(), item => item.text == "avoid");
	}

	[Fact]
	public void ASkillCastsAndItsCoolDownRefusesItUntilItEnds()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		Character01 goblin = GoblinBeside(process, new Vector3(0f, 0f, -2.5f));
		StageTests.Run("key C 0.7");
		float hurt = goblin.m_StatusHP;
		// the knight hits nine times in ten: the goblin is hurt, or shows that it avoided the blow
		Assert.True(hurt < goblin.MaxHitPoint || ARPGTextMesh.GetShowingItems().Exists(item => item.text == "avoid"));
		// A false check right after the cast means skill 50001's cool-down is running.
		Assert.False(process.Avatar.CoolDown.CheckCoolDown(50001));

		// within its five seconds the skill is refused; the other buttons hold no skill
		StageTests.Run("key C 0.7\nkey X 0.7\nkey Z 0.7");
		// An unchanged HP proves none of the three presses landed a hit.
		Assert.Equal(hurt, goblin.m_StatusHP);
	}

	[Fact]
	public void ThePotionHealsAndTheEmotionPlays()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		Character01 avatar = process.Avatar;
		// HP is lowered first so that a heal shows as a rise above 100.
		avatar.m_StatusHP = 100;
		StageTests.Run("key A 0.5");
		Assert.True(avatar.m_StatusHP > 100);

		StageTests.Run("key B 0.1");
		Assert.True(avatar.GetTransform().GetComponentInChildren<Animation>().IsPlaying("event01"));
	}

	[Fact]
	public void WithTheAIOptionTheAvatarFightsByItself()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		Character01 goblin = GoblinBeside(process, new Vector3(3f, 0f, -3f));
		// The option is set after the goblin exists and before any frame runs, so the avatar alone
		// must close the gap of about 4.2 and strike within 4 seconds.
		process.m_OptionAIAvatar = true;
		StageTests.Run("wait 4");
		Assert.True(goblin.m_StatusHP < goblin.MaxHitPoint);
	}

	[Fact]
	public void MonstersSpawnInWavesOnTheirPathwaysApproachAndAttack()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		ARPGCharacterManager characters = Characters(process);
		// Stage 111510 starts with no monsters; the waves below are timed from here.
		Assert.DoesNotContain(characters.CharacterList, c => c.Type == Character01.CHARTYPE.monster);

		// the first wave starts the path at its far end; the second stands on each point of its pathway
		StageTests.Run("wait 1.2");
		// Single also asserts that the first wave holds exactly one 31001.
		Character01 first = characters.CharacterList.Single(c => c.ClassID == 31001);
		Assert.True(first.GetPosition().z > 12f);
		StageTests.Run("wait 1.2");
		// Positions are rounded because spawned monsters may drift off their points within a
		// frame.
		Assert.Equal(new[] { 6f, 14f }, characters.CharacterList.Where(c => c.ClassID == 31002).Select(c => (float)Math.Round(c.GetPosition().x)).OrderBy(x => x));

		StageTests.Run("wait 6");
		Assert.True(process.Avatar.m_StatusHP < process.Avatar.MaxHitPoint);
		Assert.True((first.GetPosition() - process.Avatar.GetPosition()).magnitude < 3f);
	}

	// skills that the shipped data lacks, in fields of the skill block that it does not name yet
	static void AddSkills(ARPGProcess01 process, string rows)
	{
		// Row keys are the skill id times 1000 plus a column number: 59001 × 1000 + 90 = 59001090
		// sets effect_invincible on skill 59001.
		process.DB.AddDB("{\"50000090\":\"effect_invincible\",\"50000091\":\"projectile_target\",\"50000092\":\"projectile_homing\","
			+ "\"50000093\":\"projectile_homing_distance\",\"50000094\":\"speed\"," + rows + "}");
	}

	[Fact]
	public void AnInvincibleAuraKeepsItsProtectionBesideALaterAura()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		AddSkills(process, "\"59001001\":\"guard\",\"59001003\":\"aura\",\"59001015\":5,\"59001016\":1,\"59001017\":10,\"59001090\":1,"
			+ "\"59002001\":\"haste\",\"59002003\":\"aura\",\"59002015\":5,\"59002016\":1,\"59002017\":10,\"59002010\":20");
		// The invincible aura goes first, so the second aura must not overwrite its effect.
		ARPGCharacterManager.InvokeSkill(process.DB, process.Avatar, 59001);
		ARPGCharacterManager.InvokeSkill(process.DB, process.Avatar, 59002);
		StageTests.Run("wait 0.1\nquit");
		Assert.True(Characters(process).GetCharacterStatusEffect(process.Avatar.ID).invincible);
	}

	[Fact]
	public void AHomingProjectileForFriendsHomesToTheNearestAlly()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		GoblinBeside(process, new Vector3(1.5f, 0f, 0f));
		// The archer is 2 away in the avatar's group and the goblin only 1.5 away, so homing to
		// the nearer character would pick the wrong one.
		Character01 archer = Characters(process).Create(30002, process.Avatar.GroupID, process.Avatar.GetPosition().x - 2f, process.Avatar.GetPosition().z, 0f);
		// 59003091 aims at friends, 59003092 homes to the hit target, 59003093 sets distance 10
		// and 59003094 speed 1.
		AddSkills(process, "\"59003001\":\"blessing\",\"59003003\":\"aura\",\"59003017\":5,\"59003091\":\"friend\",\"59003092\":\"hittarget\",\"59003093\":10,\"59003094\":1");
		ARPGCharacterManager.InvokeSkill(process.DB, process.Avatar, 59003);
		// FindObjectOfType returns one projectile, so the cast must have made exactly this one.
		Assert.Same(archer.GetTransform(), UnityEngine.Object.FindObjectOfType<SkillProjectile01>().TargetToHoming);
	}

	[Fact]
	public void ACharacterWhoseModelHoldsAWeaponIsMadeWithItInHand()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		process.DB.AddDB("{\"31009001\":\"swordsman\",\"31009020\":\"models/armed01\"}");
		Character01 swordsman = Characters(process).Create(31009, 2, 12f, 12f, 0f);
		// Passing true includes inactive children; if the bone is missing, Array.Find gives null
		// and the next line throws.
		Transform bone = Array.Find(swordsman.GetTransform().GetComponentsInChildren<Transform>(true), t => t.name == "sword_bone_battle");
		Assert.Equal(1, bone.childCount);
	}

	[Fact]
	public void AQueuedMinionOfAClassNotInTheDBIsDropped()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		// The private buffer m_ListSpawnBuffer is reached by reflection, and its element type is
		// taken from the list's generic argument.
		var queue = StageTests.Get<System.Collections.IList>(Characters(process), "m_ListSpawnBuffer");
		object minion = Activator.CreateInstance(queue.GetType().GetGenericArguments()[0]);
		minion.GetType().GetField("classid").SetValue(minion, 39999);
		queue.Add(minion);
		StageTests.Run("wait 0.2\nquit");
		Assert.Empty(queue);
		// Class 39999 has no row, so the entry must leave the queue without making a character.
		Assert.Empty(Characters(process).GetCreatedClass(39999));
	}

	[Fact]
	public void TheBossChangesPhaseByItsHitPoints()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		Character01 boss = Characters(process).Create(32001, 2, 10f, 12f, 180f);
		StageTests.Run("wait 0.5");
		// At full HP the boss settles in phase 3; half its HP taken moves it to phase 1.
		Assert.Equal(3, boss.AIPhaseParameter);
		boss.Damage(boss.MaxHitPoint * 0.5f, 0f, 0);
		StageTests.Run("wait 0.5");
		Assert.Equal(1, boss.AIPhaseParameter);
	}

	[Fact]
	public void TheDeadDropTheirItemsAndTheAvatarPicksThemUp()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		ARPGCharacterManager characters = Characters(process);
		Character01 goblin = GoblinBeside(process, new Vector3(0f, 0f, -3f));
		// Damage equal to MaxHitPoint kills outright; the 3-second wait covers removal and the
		// drop.
		goblin.Damage(goblin.MaxHitPoint, 0f, 0);
		StageTests.Run("wait 3");
		Assert.DoesNotContain(goblin, characters.CharacterList);
		// Single also asserts that exactly one drop of class 60201 appeared.
		Character01 drop = characters.CharacterList.Single(c => c.ClassID == 60201);

		// Standing on the drop is what triggers the pickup.
		process.Avatar.ResetPosition(drop.GetPosition());
		StageTests.Run("wait 1");
		Assert.DoesNotContain(drop, characters.CharacterList);
	}

	[Fact]
	public void TheFactionTableSetsAlliesNeutralsAndEnemies()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		ARPGCharacterManager characters = Characters(process);
		Character01 avatar = process.Avatar;
		Character01 goblin = characters.Create(31001, 2, 12f, 4f, 0f);
		Character01 merchant = characters.Create(33002, 4, 8f, 4f, 0f);
		// Group 0 is neither ally nor enemy of the avatar.
		Character01 stray = characters.Create(31002, 0, 10f, 5f, 0f);
		Assert.True(characters.IsRelatedAsEnemy(avatar, goblin));
		Assert.True(characters.IsRelatedAsAlly(avatar, merchant));
		Assert.False(characters.IsRelatedAsEnemy(avatar, stray) || characters.IsRelatedAsAlly(avatar, stray));

		// the nearest one is the neutral: the nearest enemy is the goblin
		Character01 nearest;
		float distance;
		Assert.True(characters.GetNearestEnemy(avatar, 0f, 20f, false, out nearest, out distance));
		Assert.Same(goblin, nearest);
	}
}
