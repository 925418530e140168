/*
 * Drives a SPUM prefab's Animator by PlayerState. PopulateAnimationLists must run first to copy
 * the four inspector lists into StateAnimationPairs. OverrideControllerInit then locates the
 * Animator and picks each state's first clip. PlayAnimation records the chosen clip for a state
 * and restarts the Animator state named after that PlayerState, doing nothing while no Animator
 * has been found.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SPUM 角色预制体上的动画组件：character 通过它播放 SPUM 动画。
/// 每个 PlayerState 有一列动画片段（预制体上填好），PlayAnimation 选其中第 index 个作该状态的片段，
/// 再让 Animator 进入同名状态；"1_Move" 只在 MOVE 时为真。
/// </summary>
public class SPUM_Prefabs : MonoBehaviour
{
    public Animator _anim;

    public List<AnimationClip> IDLE_List = new List<AnimationClip>();
    public List<AnimationClip> MOVE_List = new List<AnimationClip>();
    public List<AnimationClip> ATTACK_List = new List<AnimationClip>();
    public List<AnimationClip> DEATH_List = new List<AnimationClip>();

    /// <summary>
    /// Filled only by PopulateAnimationLists with copies, so later edits to IDLE_List and the other
    /// lists are not seen until it runs again.
    /// </summary>
    private readonly Dictionary<PlayerState, List<AnimationClip>> StateAnimationPairs = new Dictionary<PlayerState, List<AnimationClip>>();
    // 各状态眼下用的片段（Animator 里同名状态播放它）
    private readonly Dictionary<PlayerState, AnimationClip> 当前片段 = new Dictionary<PlayerState, AnimationClip>();

    /// <summary>每个状态都已有至少一个片段。</summary>
    public bool allListsHaveItemsExist()
    {
        // A state with no entry, as before PopulateAnimationLists has run, or with an empty list
        // makes the result false.
        foreach (PlayerState state in System.Enum.GetValues(typeof(PlayerState)))
        {
            if (!StateAnimationPairs.TryGetValue(state, out List<AnimationClip> 片段表) || 片段表.Count == 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>按状态收起预制体上的片段列表。</summary>
    public void PopulateAnimationLists()
    {
        StateAnimationPairs[PlayerState.IDLE] = new List<AnimationClip>(IDLE_List);
        StateAnimationPairs[PlayerState.MOVE] = new List<AnimationClip>(MOVE_List);
        StateAnimationPairs[PlayerState.ATTACK] = new List<AnimationClip>(ATTACK_List);
        StateAnimationPairs[PlayerState.DEATH] = new List<AnimationClip>(DEATH_List);
    }

    /// <summary>找到 Animator，各状态回到第一个片段。</summary>
    public void OverrideControllerInit()
    {
        if (_anim == null)
        {
            // The true argument also searches inactive children, so a disabled Animator object is
            // still found.
            _anim = GetComponentInChildren<Animator>(true);
        }
        // Clearing first drops any previous choices; states whose list is empty get no entry at
        // all.
        当前片段.Clear();
        foreach (var kv in StateAnimationPairs)
        {
            if (kv.Value.Count > 0)
            {
                当前片段[kv.Key] = kv.Value[0];
            }
        }
    }

    /// <summary>播放状态的第 index 个片段；超出列表时用第一个。</summary>
    public void PlayAnimation(PlayerState PlayState, int index)
    {
        if (_anim == null)
        {
            return;
        }
        if (StateAnimationPairs.TryGetValue(PlayState, out List<AnimationClip> 片段表) && 片段表.Count > 0)
        {
            // An out-of-range index falls back to clip 0: index 3 on a two-clip list picks the
            // first clip. An unknown or empty state keeps its old entry.
            当前片段[PlayState] = 片段表[index >= 0 && index < 片段表.Count ? index : 0];
        }
        _anim.SetBool("1_Move", PlayState == PlayerState.MOVE);
        // The Animator state name must equal the enum name, e.g. ATTACK; normalized time 0
        // restarts it on layer 0 even if it is already playing.
        _anim.Play(PlayState.ToString(), 0, 0f);
    }
}
