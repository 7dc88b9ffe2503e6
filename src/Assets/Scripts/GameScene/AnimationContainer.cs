/*
 * Holds one animation entry's name, scale, type, alpha and shadow, each set once by the
 * constructor.
 */
using UnityEngine;

public class AnimationContainer
{
    public string name;
    public float scale;
    public string type;

    public float alpha;
    public string shadow;
    /// <summary>
    /// Callers may omit alpha, which then defaults to -1.
    /// </summary>
    public AnimationContainer(string _name, float _scale, string _type, float _alpha = -1, string _shadow = "")
    {
        name = _name;
        scale = _scale;
        type = _type;
        alpha = _alpha;
        shadow = _shadow;
    }
}
