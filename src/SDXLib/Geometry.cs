/*
 * Converts angles between degrees and radians with a float-cast pi, e.g. 180 degrees gives about
 * 3.14159.
 */
using System;

namespace SDXLib
{
    public static class Geometry
    {
        public static float DegreeToRadian(float degree)
        {
            return degree * (float)Math.PI / 180.0f;
        }

        public static float RadianToDegree(float radian)
        {
            return radian * 180.0f / (float)Math.PI;
        }
    }
}
