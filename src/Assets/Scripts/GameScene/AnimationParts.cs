/*
 * Bundles one animation step: a scene animation name, each character's animation and loop count
 * keyed by string, and two flags, all fixed at construction.
 */
using System.Collections.Generic;
using UnityEngine;
public struct AnimationInfo
{
    public readonly string animation;
    public readonly int loops;

    public AnimationInfo(string _animation, int _loops)
    {
        animation = _animation;
        loops = _loops;
    }
}
public struct AnimationParts
{
    public readonly bool skip_until_here;
    public readonly bool pause_at_end;
    public readonly string scene_animation;
    /// <summary>
    /// Readonly fixes only the reference; the caller's dictionary is stored as passed, so later
    /// edits to it still show here.
    /// </summary>
    public readonly Dictionary<string, AnimationInfo> characters;
    public AnimationParts(bool _skip_until_here, bool _pause_at_end, string _scene_animation, Dictionary<string, AnimationInfo> _characters)
    {
        skip_until_here = _skip_until_here;
        pause_at_end = _pause_at_end;
        scene_animation = _scene_animation;
        characters = _characters;
    }
}
