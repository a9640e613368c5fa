/*
 * Per-character AI decisions: each routine takes a character ID, fetches the character from m_CM,
 * and mostly picks its next AI status, duration and target through SetAIStatus. The choice is
 * steered by a random roll and by distance checks against AIDistanceNear, AIDistanceFar or
 * AutotargetDistance. Follower routines force the roll to 0 to send a straying character back to
 * its party head or party position. Boss routines map HP ratio to a phase, flash red and idle on a
 * phase change, and fire that phase's DB special skills. The trigger handlers at the end only
 * return a fixed result.
 */
using UnityEngine;
using System;
using System.Linq;

public partial class ARPGProcess01 : MonoBehaviour
{
    /// <summary>
    /// Rush with pauses: 1 roll in 20 idles for 0.25 s; otherwise the character targets the nearest
    /// enemy at any range and chooses INTERVAL, ATTACK or APPROACH by distance. If neither search
    /// finds an enemy, no status is set in this call.
    /// </summary>
    private bool RPC_AIRushWithInterval(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        // Random.value can reach 1.0, so the 0.99999 factor keeps the cast below 20 and rolls run
        // 0 to 19; for example, 1.0 * 20 * 0.99999 = 19.9998 gives 19.
        int rand = (int)(UnityEngine.Random.value * 20 * 0.99999f);
        switch (rand)
        {
            case 0:
            default:
                character.SetAIStatus(Character01.AISTATUS.IDLE, 0.25f, null);
                break;
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
            case 19:
                Character01 nearestEnemy;
                float nearestEnemyDistance;
                // The first search passes true for the flag; only when AITraceRoute is set is a
                // second search made with the flag false, so a character without AITraceRoute gets
                // a single search.
                if ( m_CM.GetNearestEnemy(character, 0f, float.MaxValue, true, out nearestEnemy, out nearestEnemyDistance)
                    || (character.AITraceRoute && m_CM.GetNearestEnemy(character, 0f, float.MaxValue, !character.AITraceRoute, out nearestEnemy, out nearestEnemyDistance)) )
                {
                    // A character that cannot attack yet and is in no rigid state holds an
                    // INTERVAL on the enemy instead of closing in.
                    if (!character.IsAttackAvailable() && character.IsRigid() == Character01.RIGIDTYPE.NONE)
                    {
                        character.SetAIStatus(Character01.AISTATUS.INTERVAL, 0.25f, nearestEnemy);
                    }
                    else if (nearestEnemyDistance < character.AIDistanceNear * 0.5f + nearestEnemy.GetSizeRadius() && nearestEnemy.IsRigid() != Character01.RIGIDTYPE.DAMAGED)
                    {
                        // Reached when the enemy is inside half the near range plus its radius and
                        // is not in its DAMAGED rigid state; a damaged enemy that close falls
                        // through to the attack check. With AIDistanceNear 4 and enemy radius 1,
                        // the character pauses under 3, attacks under 5 if the enemy is a building
                        // or has an open route, and otherwise approaches.
                        character.SetAIStatus(Character01.AISTATUS.INTERVAL, 0.25f, nearestEnemy);
                    }
                    else
                    {
                        if (nearestEnemyDistance < character.AIDistanceNear + nearestEnemy.GetSizeRadius() && (nearestEnemy.IsBuilding() || IsOpenRoute(character, nearestEnemy)))
                        {
                            character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                        }
                        else
                        {
                            character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.2f + UnityEngine.Random.value * 0.1f, nearestEnemy);
                        }
                    }
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Follows PartyHead, or the process's Avatar when PartyHead is null. Rolls run 0 to 19: roll 0
    /// (1 in 20) regroups, rolls 1 to 16 (16 in 20) fight an enemy within AIDistanceNear, and rolls
    /// 17 to 19 (3 in 20) approach an enemy near the head.
    /// </summary>
    private bool RPC_AIFollow(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        Character01 head = character.PartyHead;
        if (head == null) { head = this.Avatar; }

        int rand = (int)(UnityEngine.Random.value * 20 * 0.99999f);

        Character01 nearestEnemy = null;
        float nearestEnemyDistance = 0f;

        if (head != null)
        {
            // Example with AIDistanceFar 10: at 12 units the roll is forced to 0, and since 12
            // exceeds half of 10 the character approaches the head. At 7 units it approaches only
            // on a chance roll of 0, and at 4 units a roll of 0 idles.
            if ((head.GetPosition() - character.GetPosition()).magnitude > character.AIDistanceFar)
                rand = 0; //be close the avatar always..
        }
        switch (rand)
        {
            case 0:
                if (head != null)
                {
                    if ((head.GetPosition() - character.GetPosition()).magnitude > character.AIDistanceFar * 0.5f)
                        character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.25f, head);
                    else
                        character.SetAIStatus(Character01.AISTATUS.IDLE, 0.25f, null);
                }
                else
                {
                    character.SetAIStatus(Character01.AISTATUS.IDLE, 0.25f, null);
                }
                break;

            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
                // With no enemy within AIDistanceNear, the current status is left unchanged in
                // this call.
                if (m_CM.GetNearestEnemy(character, 0f, character.AIDistanceNear, true, out nearestEnemy, out nearestEnemyDistance))
                {
                    // A ready DB skill takes priority over a plain attack.
                    if (character.CheckCoolDownSkillFromDB())
                        character.SetAIStatus(Character01.AISTATUS.ATTACKSKILL, 0.25f, nearestEnemy);
                    else
                        character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                }
                break;


            default:
                // This search centres on the head, not the character, out to 2.5 times
                // AIDistanceFar, and the character approaches only a building or an enemy with an
                // open route.
                if (m_CM.GetNearestEnemy(head, 0f, 2.5f * character.AIDistanceFar, true, out nearestEnemy, out nearestEnemyDistance))
                {
                    if (nearestEnemy.IsBuilding() || IsOpenRoute(character, nearestEnemy))
                    {
                        character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.2f + UnityEngine.Random.value * 0.1f, nearestEnemy);
                    }
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Escort routine for a party member: it holds its party position beside PartyHead and leaves
    /// it only while the head has an enemy nearby. Rolls run 0 to 199, so case 0 (return mode)
    /// comes up by chance only 1 time in 200 unless forced.
    /// </summary>
    private bool RPC_AIEscort(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int rand = (int)(UnityEngine.Random.value * 200 * 0.99999f);
        Character01 nearestEnemy = null;
        float nearestEnemyDistance = 0f;
        // escortPos is the member's party position around the head, from its radius, current
        // position and PartyOrder. When that point is not an open place, the head's own position
        // is used instead.
        Vector3 escortPos = Character01.GetPartyPosition(character.PartyHead, character.GetSizeRadius(), character.GetPosition(), character.PartyOrder);
        if (!IsOpenPlace(escortPos))
        {
            escortPos = character.PartyHead.GetPosition();
        }

        // Return mode is forced unless an enemy is within 2.5 times AIDistanceFar of the head and
        // the member is no more than 3 plus the head's radius from escortPos. Example: with head
        // radius 1 the limit is 4, so a member 5 units from escortPos returns even with enemies
        // around.
        if (m_CM.GetNearestEnemy(character.PartyHead, 0f, 2.5f * character.AIDistanceFar, true, out nearestEnemy, out nearestEnemyDistance) &&
            (escortPos - character.GetPosition()).magnitude <= (3f + character.PartyHead.GetSizeRadius()))
        {
            //keep rush
        }
        else { rand = 0; }

        switch (rand)
        {
            //return mode
            case 0:
                {
                    // nearestEnemyDistance is reused here for the distance to the head,
                    // overwriting the search result.
                    nearestEnemyDistance = (character.PartyHead.GetPosition() - character.GetPosition()).magnitude;
                    // Beyond 2.5 times AIDistanceFar plus the head's radius, the member is warped
                    // with SummonWarpToFollower and idles with a 0.05 s duration instead of the
                    // usual 0.25. Closer than that, it walks back under ESCORT.
                    if (nearestEnemyDistance > 2.5f * character.AIDistanceFar + character.PartyHead.GetSizeRadius())
                    {
                        SummonWarpToFollower(character);
                        character.SetAIStatus(Character01.AISTATUS.IDLE, 0.05f, character.PartyHead);
                    }
                    else
                    {
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.25f, character.PartyHead);
                    }
                }
                break;
            default:
                // The head's current AITarget is taken when the member regards it as an enemy.
                // Otherwise the nearest enemy within AIDistanceFar of the member is searched for.
                if (character.PartyHead != null && character.IsTargetEnemy(character.PartyHead.AITarget))
                {
                    nearestEnemy = character.PartyHead.AITarget;
                    // Distance to the head's target is measured on the horizontal plane, with the
                    // height difference zeroed; the fallback search supplies its own distance.
                    Vector3 v = nearestEnemy.GetPosition() - character.GetPosition();
                    v.y = 0;
                    nearestEnemyDistance = v.magnitude;
                }
                else
                {
                    nearestEnemy = null;
                    m_CM.GetNearestEnemy(character, 0f, character.AIDistanceFar, true, out nearestEnemy, out nearestEnemyDistance);
                }
                if (nearestEnemy != null)
                {
                    // With no enemy found, no status is set. Within AIDistanceNear plus the
                    // enemy's radius the member attacks; within AIDistanceFar plus that radius it
                    // approaches; farther out it returns to escorting.
                    if (nearestEnemyDistance < character.AIDistanceNear + nearestEnemy.GetSizeRadius())
                    {
                        character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                    }
                    else if (nearestEnemyDistance < character.AIDistanceFar + nearestEnemy.GetSizeRadius())
                    {
                        // The exclamation icon appears only on the switch from ESCORT into
                        // APPROACH, not on a repeated approach.
                        if (character.AIStatus == Character01.AISTATUS.ESCORT)
                            AREffect.CreateInstance("Effects/mh2statusicon/icon_exclamation", character.GetHeadTransform(), Vector3.up, 0f, 0f);
                        character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.25f, nearestEnemy);
                    }
                    else
                    {
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.25f, character.PartyHead);
                    }
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Same flow as RPC_AIEscort with two differences. The member may stray up to 5 (not 3) plus
    /// the head's radius from escortPos before being forced back. The head's target is used only
    /// when it is a building or has an open route from the member.
    /// </summary>
    private bool RPC_AIEscortAttacker(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int rand = (int)(UnityEngine.Random.value * 200 * 0.99999f);
        Character01 nearestEnemy = null;
        float nearestEnemyDistance = 0f;
        Vector3 escortPos = Character01.GetPartyPosition(character.PartyHead, character.GetSizeRadius(), character.GetPosition(), character.PartyOrder);
        if (!IsOpenPlace(escortPos))
        {
            escortPos = character.PartyHead.GetPosition();
        }

        if (m_CM.GetNearestEnemy(character.PartyHead, 0f, 2.5f * character.AIDistanceFar, true, out nearestEnemy, out nearestEnemyDistance) &&
            (escortPos - character.GetPosition()).magnitude <= (5f + character.PartyHead.GetSizeRadius()))
        {
            //keep rush
        }
        else { rand = 0; }

        switch (rand)
        {
            //return mode
            case 0:
                {
                    nearestEnemyDistance = (character.PartyHead.GetPosition() - character.GetPosition()).magnitude;
                    if (nearestEnemyDistance > 2.5f * character.AIDistanceFar + character.PartyHead.GetSizeRadius())
                    {
                        SummonWarpToFollower(character);
                        character.SetAIStatus(Character01.AISTATUS.IDLE, 0.05f, character.PartyHead);
                    }
                    else
                    {
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.25f, character.PartyHead);
                    }
                }
                break;
            default:
                if (character.PartyHead != null && character.IsTargetEnemy(character.PartyHead.AITarget) && (character.PartyHead.AITarget.IsBuilding() || IsOpenRoute(character, character.PartyHead.AITarget)))
                {
                    nearestEnemy = character.PartyHead.AITarget;
                    Vector3 v = nearestEnemy.GetPosition() - character.GetPosition();
                    v.y = 0;
                    nearestEnemyDistance = v.magnitude;
                }
                else
                {
                    nearestEnemy = null;
                    m_CM.GetNearestEnemy(character, 0f, character.AIDistanceFar, true, out nearestEnemy, out nearestEnemyDistance);
                }
                // Unlike RPC_AIEscort, the final fallback to ESCORT also requires PartyHead to be
                // non-null.
                if (nearestEnemy != null)
                {
                    if (nearestEnemyDistance < character.AIDistanceNear + nearestEnemy.GetSizeRadius())
                    {
                        character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                    }
                    else if (nearestEnemyDistance < character.AIDistanceFar + nearestEnemy.GetSizeRadius())
                    {
                        if (character.AIStatus == Character01.AISTATUS.ESCORT)
                            AREffect.CreateInstance("Effects/mh2statusicon/icon_exclamation", character.GetHeadTransform(), Vector3.up, 0f, 0f);
                        character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.25f, nearestEnemy);
                    }
                    else if (character.PartyHead != null)
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.25f, character.PartyHead);
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Escort variant that stays tight to its party position, with 0.75 units of slack from
    /// escortPos. It fights only an enemy the head is targeting or one within AIDistanceNear, and
    /// attacks its pick without an approach step.
    /// </summary>
    private bool RPC_AIEscortWithInterval(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int rand = (int)(UnityEngine.Random.value * 200 * 0.99999f);
        Character01 nearestEnemy = null;
        float nearestEnemyDistance = 0f;
        Vector3 escortPos = Character01.GetPartyPosition(character.PartyHead, character.GetSizeRadius(), character.GetPosition(), character.PartyOrder);
        if (!IsOpenPlace(escortPos))
        {
            escortPos = character.PartyHead.GetPosition();
        }

        if (m_CM.GetNearestEnemy(character.PartyHead, 0f, 2.5f * character.AIDistanceFar, true, out nearestEnemy, out nearestEnemyDistance) &&
            (escortPos - character.GetPosition()).magnitude <= (3f + character.PartyHead.GetSizeRadius()))
        {
            //keep rush
        }
        else { rand = 0; }

        switch (rand)
        {
            //return mode
            case 0:
                {
                    nearestEnemyDistance = (character.PartyHead.GetPosition() - character.GetPosition()).magnitude;
                    if (nearestEnemyDistance > 2.5f * character.AIDistanceFar + character.PartyHead.GetSizeRadius())
                    {
                        SummonWarpToFollower(character);
                        character.SetAIStatus(Character01.AISTATUS.IDLE, 0.05f, character.PartyHead);
                    }
                    else
                    {
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.25f, character.PartyHead);
                    }
                }
                break;
            default:
                if (character.PartyHead != null)
                {
                    // Farther than 0.75 from escortPos, the member walks back under ESCORT; this
                    // break leaves the switch and skips target selection.
                    if ((escortPos - character.GetPosition()).magnitude > 0.75f)
                    {
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.25f, character.PartyHead);
                        break;
                    }
                }

                if (character.PartyHead != null && character.PartyHead.AITarget != null && character.IsTargetEnemy(character.PartyHead.AITarget) && (character.PartyHead.AITarget.IsBuilding() || IsOpenRoute(character, character.PartyHead.AITarget)))
                {
                    nearestEnemy = character.PartyHead.AITarget;
                    Vector3 v = nearestEnemy.GetPosition() - character.GetPosition();
                    v.y = 0;
                    nearestEnemyDistance = v.magnitude;
                }
                else
                {
                    nearestEnemy = null;
                    // The fallback search reaches only AIDistanceNear, so a member with no head
                    // target and no close enemy returns to ESCORT.
                    m_CM.GetNearestEnemy(character, 0f, character.AIDistanceNear, true, out nearestEnemy, out nearestEnemyDistance);
                }
                if (nearestEnemy != null)
                {
                    // Any chosen target is attacked directly; unlike RPC_AIEscort, there is no
                    // APPROACH branch.
                    character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                }
                else
                {
                    if (character.PartyHead != null)
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.25f, character.PartyHead);
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Guard routine: the character attacks enemies close by and chases those a little farther. It
    /// returns when nothing is within the larger of AIDistanceNear and AIDistanceFar.
    /// </summary>
    private bool RPC_AIHold(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int rand = (int)(UnityEngine.Random.value * 20 * 0.99999f);
        Character01 nearestEnemy = null;
        float nearestEnemyDistance = 0f;

        // No enemy in range forces roll 0, which sets RETURN.
        if (!m_CM.GetNearestEnemy(character, 0f, Mathf.Max(character.AIDistanceNear, character.AIDistanceFar), true, out nearestEnemy, out nearestEnemyDistance))
        {
            rand = 0;
        }
        // Rolls run 0 to 19: roll 0 returns (1 in 20), rolls 1 to 13 try to attack (13 in 20), and
        // rolls 14 to 19 try to approach (6 in 20). Each fighting case repeats the search and sets
        // nothing when its distance test fails.
        switch (rand)
        {
            default:
            case 0:
                character.SetAIStatus(Character01.AISTATUS.RETURN, 0.25f, null);
                break;

            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
                // The attack threshold adds both radii to AIDistanceNear: near 3, own radius 0.5
                // and enemy radius 1 allow attacks under 4.5.
                if (m_CM.GetNearestEnemy(character, 0f, Mathf.Max(character.AIDistanceNear, character.AIDistanceFar), true, out nearestEnemy, out nearestEnemyDistance)
                    && nearestEnemyDistance < character.AIDistanceNear + character.GetSizeRadius() + nearestEnemy.GetSizeRadius())
                {
                    if (nearestEnemy.IsBuilding() || IsOpenRoute(character, nearestEnemy))
                        character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                }
                break;

            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
            case 19:
            case 20:
                // The approach threshold leaves out the character's own radius: near 3 and enemy
                // radius 1 approach from 4 onward. With these values, a distance between 4 and 4.5
                // leads to attack or approach depending on the roll.
                if (m_CM.GetNearestEnemy(character, 0f, Mathf.Max(character.AIDistanceNear, character.AIDistanceFar), true, out nearestEnemy, out nearestEnemyDistance)
                    && nearestEnemyDistance >= character.AIDistanceNear + nearestEnemy.GetSizeRadius())
                {
                    // The exclamation appears only when the character was returning and now turns
                    // to chase.
                    if (character.AIStatus == Character01.AISTATUS.RETURN)
                        AREffect.CreateInstance("Effects/mh2statusicon/icon_exclamation", character.GetHeadTransform(), Vector3.up, 0f, 0f);
                    character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.2f + UnityEngine.Random.value * 0.1f, nearestEnemy);
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Player-side avatar: it regroups with its party head, picks up nearby drop items when it is
    /// the focus avatar, or fights, using skills only when it is the focus avatar. Rolls run 0 to
    /// 199; a roll of 0 with no party head sets nothing.
    /// </summary>
    private bool RPC_AIAvatar(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int rand = (int)(UnityEngine.Random.value * 200 * 0.99999f);

        Character01 partyHead = (character.PartyHead != null) ? character.PartyHead : null;
        float partyHeadDistance = 0f;
        if (partyHead != null)
        {
            Vector3 followPos = Character01.GetPartyPosition(partyHead, character.GetSizeRadius(), character.GetPosition(), character.PartyOrder);
            partyHeadDistance = (followPos - character.GetPosition()).magnitude;
        }

        // Being more than 3 units from its party position forces case 0, so the avatar walks back
        // under ESCORT before doing anything else.
        if (partyHead != null && partyHeadDistance > 3f)
        {
            rand = 0;
        }

        switch (rand)
        {
            case 0:
                if (partyHead != null)
                {
                    character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.2f, partyHead);
                }
                break;
            default:
                Character01 nearestEnemy = null;
                float nearestEnemyDistance = 0f;
                // A focus avatar walks to a drop item within max(15, AutotargetDistance) that lies
                // in an open place, once that item's TimeAlive is more than one second before
                // Time.time.
                if (IsFocusAvatar(character) &&
                    m_CM.GetNearestCharacter(character.GetPosition(), Character01.CHARTYPE.dropitem, 0f, Mathf.Max(15f, character.AutotargetDistance), false, out nearestEnemy, out nearestEnemyDistance) &&
                    IsOpenPlace(nearestEnemy.GetPosition()) &&
                    nearestEnemy.TimeAlive + 1.0f < Time.time
                )
                {
                    character.SetAIStatus(Character01.AISTATUS.MOVETO, 0.2f, nearestEnemy);
                }
                else
                {
                    float autoTargetDistance = character.AutotargetDistance;
                    Character01 target = character.PartyHead != null ? character.PartyHead.AITarget : null;
                    bool enemyFound = false;

                    nearestEnemy = null;
                    // The head's AITarget is preferred when it is an enemy, with its distance
                    // taken on the horizontal plane. Otherwise the focus avatar searches at any
                    // range and other avatars search within AutotargetDistance.
                    if (target != null && character.IsTargetEnemy(target))
                    {
                        enemyFound = true;
                        nearestEnemy = target;
                        Vector3 v = nearestEnemy.GetPosition() - character.GetPosition();
                        v.y = 0;
                        nearestEnemyDistance = v.magnitude;
                    }
                    if (!enemyFound)
                    {
                        enemyFound = m_CM.GetNearestEnemy(character, 0f, (IsFocusAvatar(character) ? float.MaxValue : character.AutotargetDistance), false, out nearestEnemy, out nearestEnemyDistance);
                    }

                    if (enemyFound)
                    {
                        // The attack range is at least the touching distance of the two bodies:
                        // AutotargetDistance 2 with radii 1.5 and 1 gives max(2, 2.5) = 2.5.
                        autoTargetDistance = Mathf.Max(character.AutotargetDistance, character.GetSizeRadius() + nearestEnemy.GetSizeRadius());
                        if (nearestEnemyDistance < autoTargetDistance && (nearestEnemy.IsBuilding() || IsOpenRoute(character, nearestEnemy)))
                        {
                            if (IsFocusAvatar(character) && character.CheckCoolDownSkillFromDB())
                                character.SetAIStatus(Character01.AISTATUS.ATTACKSKILL, 0.25f, nearestEnemy);
                            else
                                character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                        }
                        else
                        {
                            // When out of range or blocked, the avatar approaches only an enemy
                            // standing in an open place or a building; otherwise no status is set.
                            if (IsOpenPlace(nearestEnemy.GetPosition()) || nearestEnemy.IsBuilding())
                                character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.2f + UnityEngine.Random.value * 0.1f, nearestEnemy);
                        }
                    }
                    else if (character.PartyHead != null)
                    {
                        // With no enemy, the avatar follows the head if there is one, and
                        // otherwise idles.
                        character.SetAIStatus(Character01.AISTATUS.ESCORT, 0.2f, character.PartyHead);
                    }
                    else
                    {
                        character.SetAIStatus(Character01.AISTATUS.IDLE, 0.2f, null);
                    }
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Enemy-side avatar: 1 roll in 200 idles. Otherwise it finds the nearest enemy at any range,
    /// attacks it or uses a ready DB skill within the auto-target range, and approaches it
    /// otherwise.
    /// </summary>
    private bool RPC_AIEnemyAvatar(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        Character01 nearestEnemy = null;
        float nearestEnemyDistance = 0f;
        int rand = (int)(UnityEngine.Random.value * 200 * 0.99999f);

        switch (rand)
        {
            case 0:
                character.SetAIStatus(Character01.AISTATUS.IDLE, 0.2f, null);
                break;
            default:
                float autoTargetDistance = character.AutotargetDistance;
                if (m_CM.GetNearestEnemy(character, 0f, float.MaxValue, false, out nearestEnemy, out nearestEnemyDistance))
                {
                    autoTargetDistance = Mathf.Max(character.AutotargetDistance, character.GetSizeRadius() + nearestEnemy.GetSizeRadius());
                    if (nearestEnemyDistance < autoTargetDistance && (nearestEnemy.IsBuilding() || IsOpenRoute(character, nearestEnemy)))
                    {
                        if (character.CheckCoolDownSkillFromDB())
                            character.SetAIStatus(Character01.AISTATUS.ATTACKSKILL, 0.25f, nearestEnemy);
                        else
                            character.SetAIStatus(Character01.AISTATUS.ATTACK, 0.25f, nearestEnemy);
                    }
                    else
                    {
                        // Unlike RPC_AIAvatar, the approach is not limited to open places or
                        // buildings, and a blocked route inside the range also lands here.
                        character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.2f + UnityEngine.Random.value * 0.1f, nearestEnemy);
                    }
                }
                else
                {
                    character.SetAIStatus(Character01.AISTATUS.IDLE, 0.2f, null);
                }
                break;
        }
        return true;
    }
    /// <summary>
    /// Pathway boss: phase is StatusHPRatio times 3.9, truncated, so only a ratio of about 0.77 or
    /// more reaches phase 3. For example, 0.76 gives 2.96, which is phase 2, and 1.0 gives 3.9,
    /// which is phase 3.
    /// </summary>
    private bool RPC_BOSSPathway(int chID)
    {
       
        Character01 character = m_CM.GetCharacter(chID);
        int phase = (int)(character.StatusHPRatio * 3.9f);
        // On a phase change, the phase is stored, the material swap is reverted, a red amplitude
        // flash starts, and IDLE is set for 1 s. The phase branch below still runs in the same
        // call and may set another status after it.
        if (character.AIPhaseParameter != phase)
        {
            Debug.Log("change phase");
            character.AIPhaseParameter = phase;
            var swap = character.GetTransform().GetComponent<ARMaterialSwap>();
            swap.RevertSwapMaterial();
            swap.SwapMaterial(1.0f, Color.red, ARMaterialSwap.TYPE.AMPLITUDE, 0.7f);
            character.SetAIStatus(Character01.AISTATUS.IDLE, 1f, null);
        }
        switch (phase)
        {
            case 0: //IDLE 
                // Phases 0 to 2 only call SetPathway with false, null and -1, and set no AI
                // status.
                character.SetPathway(false, null, -1f);
                break;

            case 1: //stop at last pathway1
                character.SetPathway(false, null, -1f);
                break;

            case 2: //stop at last pathway1
                character.SetPathway(false, null, -1f);
                break;

            case 3:
                Character01 nearestEnemy;
                float nearestEnemyDistance;

                // At phase 3 the boss attacks, holding ATTACK for 1 s, only when all of these
                // hold: it may attack on its pathway, a building or open-route enemy is within
                // AIDistanceNear plus its radius, and a coin flip over 0.5 succeeds. Otherwise it
                // sets APPROACH with no target.
                if (character.CanAttackOnPathway() &&
                    m_CM.GetNearestEnemy(character, 0f, Mathf.Max(character.AIDistanceNear, character.AIDistanceFar), true, out nearestEnemy, out nearestEnemyDistance)
                    && nearestEnemyDistance < character.AIDistanceNear + nearestEnemy.GetSizeRadius()
                    && (nearestEnemy.IsBuilding() || IsOpenRoute(character, nearestEnemy))
                    && UnityEngine.Random.value > 0.5f)
                    character.SetAIStatus(Character01.AISTATUS.ATTACK, 1f, nearestEnemy);
                else
                    character.SetAIStatus(Character01.AISTATUS.APPROACH, 0.25f, null);
                break;
        }
        return true;
    }

    /// <summary>
    /// Raghaim boss: phase is StatusHPRatio times 3.99999, truncated, which splits HP into quarters
    /// with full HP in phase 3. A ratio of 1.0 gives 3.99999 (phase 3) and 0.5 gives 1.999995
    /// (phase 1), so lower phases mean lower HP.
    /// </summary>
    private bool RPC_BOSSRaghaim(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int phase = (int)(character.StatusHPRatio * 3.99999f);
        if (character.AIPhaseParameter != phase)
        {
            Debug.Log("change phase");
            var swap = character.GetTransform().GetComponent<ARMaterialSwap>();
            swap.RevertSwapMaterial();
            swap.SwapMaterial(1.0f, Color.red, ARMaterialSwap.TYPE.AMPLITUDE, 0.7f);
            character.AIPhaseParameter = phase;
            character.SetAIStatus(Character01.AISTATUS.IDLE, 1f, null);
        }
        // Phase 0 calls SkillSpecialFromDB with indices 0 and 1, phase 1 with 1, and phase 2 with
        // 0, each passing the same -999999 argument before the shared RPC_AIRush decision; phase 3
        // only rushes.
        switch (phase)
        {
            case 0:
                character.SkillSpecialFromDB(0, -999999f);
                character.SkillSpecialFromDB(1, -999999f);
                RPC_AIRush(chID);
                break;
            case 1:
                character.SkillSpecialFromDB(1, -999999f);
                RPC_AIRush(chID);
                break;
            case 2:
                character.SkillSpecialFromDB(0, -999999f);
                RPC_AIRush(chID);
                break;
            case 3:
                RPC_AIRush(chID);
                break;
        }
        return true;
    }


    /// <summary>
    /// Same phase and flash scheme and the same skill indices per phase as RPC_BOSSRaghaim, but
    /// movement is decided by the guard routine RPC_AIHold.
    /// </summary>
    private bool RPC_BOSSElpisaro(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int phase = (int)(character.StatusHPRatio * 3.99999f);
        if (character.AIPhaseParameter != phase)
        {
            Debug.Log("change phase");
            var swap = character.GetTransform().GetComponent<ARMaterialSwap>();
            swap.RevertSwapMaterial();
            swap.SwapMaterial(1.0f, Color.red, ARMaterialSwap.TYPE.AMPLITUDE, 0.7f);
            character.AIPhaseParameter = phase;
            character.SetAIStatus(Character01.AISTATUS.IDLE, 1f, null);
        }
        switch (phase)
        {            
            case 0:
                character.SkillSpecialFromDB(0, -999999f);
                character.SkillSpecialFromDB(1, -999999f);
                RPC_AIHold(chID);
                break;
            case 1:
                character.SkillSpecialFromDB(1, -999999f);
                RPC_AIHold(chID);
                break;
            case 2:
                character.SkillSpecialFromDB(0, -999999f);
                RPC_AIHold(chID);
                break;
            case 3:
                RPC_AIHold(chID);
                break;
        }
        return true;
    }

    private bool RPC_BOSS_Bella1(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int phase = (int)(character.StatusHPRatio * 3.99999f);
        if (character.AIPhaseParameter != phase)
        {
            Debug.Log("change phase");
            var swap = character.GetTransform().GetComponent<ARMaterialSwap>();
            swap.RevertSwapMaterial();
            swap.SwapMaterial(1.0f, Color.red, ARMaterialSwap.TYPE.AMPLITUDE, 0.7f);
            character.AIPhaseParameter = phase;
            character.SetAIStatus(Character01.AISTATUS.IDLE, 1f, null);
        }
        // Skill indices 0 and 1 fire in phases 0 and 1, and only index 0 in phases 2 and 3, each
        // followed by RPC_AIHold.
        switch (phase)
        {
            case 0:
                character.SkillSpecialFromDB(0, -999999f);
                character.SkillSpecialFromDB(1, -999999f);
                RPC_AIHold(chID);
                break;
            case 1:
                character.SkillSpecialFromDB(0, -999999f);
                character.SkillSpecialFromDB(1, -999999f);
                RPC_AIHold(chID);
                break;
            case 2:
                character.SkillSpecialFromDB(0, -999999f);
                RPC_AIHold(chID);
                break;
            case 3:
                character.SkillSpecialFromDB(0, -999999f);
                RPC_AIHold(chID);
                break;
        }
        return true;
    }
    private bool RPC_BOSS_DELIGHT(int chID)
    {
        Character01 character = m_CM.GetCharacter(chID);
        int phase = (int)(character.StatusHPRatio * 3.99999f);
        if (character.AIPhaseParameter != phase)
        {
            Debug.Log("change phase");
            var swap = character.GetTransform().GetComponent<ARMaterialSwap>();
            swap.RevertSwapMaterial();
            swap.SwapMaterial(1.0f, Color.red, ARMaterialSwap.TYPE.AMPLITUDE, 0.7f);
            character.AIPhaseParameter = phase;
            character.SetAIStatus(Character01.AISTATUS.IDLE, 1f, null);
        }
        // With RPC_AIRush: skills 0 to 2 fire in phase 0, skills 1 and 2 in phase 1, none in phase
        // 2, and only skill 0 in phase 3, the full-HP phase.
        switch (phase)
        {
            case 0:
                character.SkillSpecialFromDB(0, -999999f);
                character.SkillSpecialFromDB(1, -999999f);
                character.SkillSpecialFromDB(2, -999999f);                
                RPC_AIRush(chID);
                break;
            case 1:
                character.SkillSpecialFromDB(1, -999999f);
                character.SkillSpecialFromDB(2, -999999f);
                RPC_AIRush(chID);
                break;
            case 2:
                RPC_AIRush(chID);
                break;            
            case 3:
                character.SkillSpecialFromDB(0, -999999f);
                RPC_AIRush(chID);
                break;
        }
        return true;
    }
    /// <summary>
    /// Returns false without using stageid; the trigger handlers below likewise ignore triggerID
    /// and return true.
    /// </summary>
    private bool RPC_Stage_Continue_Map(int stageid)
    {
        return false;
    }

    private bool RPC_Condition_A(int triggerID)
    {
        return true;
    }

    private bool RPC_Condition_B(int triggerID)
    {
        return true;
    }

    private bool RPC_Condition_C(int triggerID)
    {
        return true;
    }

    private bool RPC_Event_A(int triggerID)
    {
        return true;
    }

    private bool RPC_Event_B(int triggerID)
    {
        return true;
    }

    private bool RPC_Event_C(int triggerID)
    {
        return true;
    }

    private bool RPC_Action_A(int triggerID)
    {
        return true;
    }

    private bool RPC_Action_B(int triggerID)
    {
        return true;
    }

    private bool RPC_Action_C(int triggerID)
    {
        return true;
    }
}
