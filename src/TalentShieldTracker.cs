/*
 * Tracks separate timed shield grants for one character and mirrors every change into the owner's
 * true_护盾 total through Clamp护盾. Init must supply the owner first; until then AddShield,
 * AbsorbShield and the Update cleanup return early. AddShield merges a grant into an entry with a
 * nearby expiry or appends a new one, evicting the oldest when full. AbsorbShield drains entries
 * oldest first. Update drops expired entries every 0.05s and subtracts whatever they still held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TalentShieldTracker : MonoBehaviour
{
    /// <summary>
    /// Entry cap used when maxStacks ≤ 0; overflow is handled by merging the two oldest entries
    /// instead of dropping shield.
    /// </summary>
    private const int 无上限模式最大条目数 = 32;
    /// <summary>
    /// Expiries within 0.2s count as one grant: an entry expiring at 10.10 absorbs a new grant
    /// expiring at 10.25 and keeps its own 10.10 expiry.
    /// </summary>
    private const float 合并过期时间窗口 = 0.2f;
    private character _owner;
    private readonly List<ShieldEntry> _entries = new List<ShieldEntry>();
    private float _清理计时 = 0f;

    private class ShieldEntry
    {
        public long remaining;
        public float expiresAt;
    }

    public void Init(character owner)
    {
        _owner = owner;
    }

    public void AddShield(long amount, float duration, int maxStacks)
    {
        if (_owner == null || amount <= 0L || duration <= 0f) return;

        float expiresAt = Time.time + duration;

        for (int i = _entries.Count - 1; i >= 0; i--)
        {
            if (Mathf.Abs(_entries[i].expiresAt - expiresAt) <= 合并过期时间窗口)
            {
                _entries[i].remaining += amount;
                _owner.true_护盾 = character.Clamp护盾(_owner.true_护盾 + amount);
                if (GamePlay.Instance != null)
                {
                    GamePlay.Instance.发射飞字(_owner.transform.position, 伤害数字.伤害类型.普通, "-" + character.格式化非负整数显示(amount));
                }
                return;
            }
        }

        // With a positive maxStacks the oldest entry is dropped through RemoveEntryAt, so its
        // leftover value also leaves the owner's total.
        if (maxStacks > 0 && _entries.Count >= maxStacks)
        {
            RemoveEntryAt(0);
        }
        else if (maxStacks <= 0 && _entries.Count >= 无上限模式最大条目数)
        {
            // Folds the oldest entry into the next one and keeps the later expiry, so the owner's
            // total is unchanged.
            if (_entries.Count >= 2)
            {
                _entries[1].remaining += _entries[0].remaining;
                _entries[1].expiresAt = Mathf.Max(_entries[1].expiresAt, _entries[0].expiresAt);
                _entries.RemoveAt(0);
            }
            else
            {
                _entries.Clear();
            }
        }

        _entries.Add(new ShieldEntry { remaining = amount, expiresAt = expiresAt });
        _owner.true_护盾 = character.Clamp护盾(_owner.true_护盾 + amount);

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(_owner.transform.position, 伤害数字.伤害类型.普通, "-" + character.格式化非负整数显示(amount));
        }
    }

    
    /// <summary>
    /// Reduces damage in place, oldest entry first, and removes each emptied entry. Entries of 30
    /// and 50 hit by 60 leave one entry of 20 and damage 0.
    /// </summary>
    public void AbsorbShield(ref long damage)
    {
        if (_owner == null || damage <= 0L || _entries.Count == 0) return;

        int index = 0;
        while (index < _entries.Count && damage > 0L)
        {
            ShieldEntry entry = _entries[index];
            long absorbed = Math.Min(entry.remaining, damage);

            if (absorbed > 0L)
            {
                entry.remaining -= absorbed;
                damage -= absorbed;
                _owner.true_护盾 = character.Clamp护盾(_owner.true_护盾 - absorbed);
            }

            if (entry.remaining <= 0L)
            {
                _entries.RemoveAt(index);
            }
            else
            {
                index++;
            }
        }
    }

    void Update()
    {
        // Throttles the expiry scan to about every 0.05s.
        _清理计时 += Time.deltaTime;
        if (_清理计时 < 0.05f) return;
        _清理计时 = 0f;

        if (_owner == null || _entries.Count == 0) return;

        float now = Time.time;
        int index = 0;
        while (index < _entries.Count)
        {
            if (_entries[index].expiresAt <= now)
            {
                RemoveEntryAt(index);
            }
            else
            {
                index++;
            }
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored. Removal subtracts the remaining value so the owner's total
    /// stays in step with the entries.
    /// </summary>
    private void RemoveEntryAt(int index)
    {
        if (index < 0 || index >= _entries.Count) return;

        ShieldEntry entry = _entries[index];
        if (_owner != null && entry.remaining > 0L)
        {
            _owner.true_护盾 = character.Clamp护盾(_owner.true_护盾 - entry.remaining);
        }
        _entries.RemoveAt(index);
    }
}
