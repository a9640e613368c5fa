/*
 * Tracks cooldowns per skill ID, each stored as an ARPGCoolDownItem built from a start time and a
 * duration. A skill is usable when it has no entry or when its finish time is before Time.time.
 */
using UnityEngine;
using System.Collections.Generic;

public class ARPGCoolDownStatus
{
    private Dictionary<int, ARPGCoolDownItem> _SkillCooldown = new Dictionary<int, ARPGCoolDownItem>();
    public ARPGCoolDownStatus()
    {
    }
    /// <summary>
    /// A skill that was never set counts as ready.
    /// </summary>
    public bool CheckCoolDown(int skillid)
    {
        bool able = true;
        if (_SkillCooldown.ContainsKey(skillid))
        {
            able = _SkillCooldown[skillid].finish < Time.time;
        }

        return able;
    }
    /// <summary>
    /// Replaces any existing entry, so the latest call wins.
    /// </summary>
    public void SetCoolDown(int skillid, float timeStart, float duration)
    {
        if (_SkillCooldown.ContainsKey(skillid))
        {
            _SkillCooldown[skillid] = ARPGCoolDownItem.Create(timeStart, duration);
        }
        else
        {
            _SkillCooldown.Add(skillid, ARPGCoolDownItem.Create(timeStart, duration));
        }
    }
    public ARPGCoolDownItem GetCoolDown(int skillid)
    {
        if (_SkillCooldown.ContainsKey(skillid))
        {
            return _SkillCooldown[skillid];
        }
        return null;
    }
}
