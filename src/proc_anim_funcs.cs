/*
 * Easing curves that map a position from 0 to 1 onto a value between start and end; each returns
 * start at 0 and end at 1.
 */
using UnityEngine;
using System;

public class PA_Funcs
{
    public static float interpolationLinear(float _start, float _end, float _pos)
    {
        return _start + (_end - _start) * _pos;
    }

    public static float interpolationCosine(float _start, float _end, float _pos)
    {
        // Eases in and out; position 0.5 gives the midpoint.
        double mu2 = (1 - Math.Cos(_pos * Math.PI)) / 2.0;
        return (float)(_start * (1.0 - mu2) + _end * mu2);
    }

    public static float interpolationSineDeceleration(float _start, float _end, float _pos)
    {
        // Works out to start + (end - start) * sin(pos·π/2); at position 0.5 the factor is about
        // 0.707.
        float val = (float)(1.0 - Math.Sin(_pos * Math.PI * 0.5));
        return _start + ((_end - _start) * (1.0f - val));
    }
    
    public static float interpolationQuadricSineDeceleration(float _start, float _end, float _pos)
    {
        float val = (float)(1.0 - Math.Sin(_pos * Math.PI * 0.5));
        // Squaring the remainder raises the factor at 0.5 to about 0.914.
        val *= val;

        return _start + ((_end - _start) * (1.0f - val));
    }
    
    public static float interpolationSineAcceleration(float _start, float _end, float _pos)
    {
        float val = (float)(Math.Sin(_pos * Math.PI * 0.5));
        return _start + ((_end - _start) * val);
    }
    
    public static float interpolationQuadricSineAcceleration(float _start, float _end, float _pos)
    {
        float val = (float)(Math.Sin(_pos * Math.PI * 0.5));
        // sin² has zero slope at both ends; at 0.5 the factor is 0.5.
        val *= val;

        return _start + ((_end - _start) * val);
    }
}
