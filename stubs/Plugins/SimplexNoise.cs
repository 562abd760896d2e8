// Stand-in for the community SimplexNoise script: a small deterministic gradient noise in [-1, 1] (3-D lattice gradients, smooth fade); see README.md.
using UnityEngine;

public static class SimplexNoise
{
    static readonly int[] perm = MakePermutation();

    // A fixed shuffle of 0..255 (a plain LCG, so it never changes), doubled to skip wrapping.
    static int[] MakePermutation()
    {
        var p = new int[256];
        for (int i = 0; i < 256; i++) p[i] = i;
        uint s = 12345;
        for (int i = 255; i > 0; i--) { s = s * 1103515245 + 12345; int j = (int)((s >> 16) % (uint)(i + 1)); int t = p[i]; p[i] = p[j]; p[j] = t; }
        var r = new int[512];
        for (int i = 0; i < 512; i++) r[i] = p[i & 255];
        return r;
    }

    static double Fade(double t) { return t * t * t * (t * (t * 6 - 15) + 10); }
    static double Lerp(double t, double a, double b) { return a + t * (b - a); }
    // The dot product of the offset with one of 12 cube-edge gradients picked by the hash.
    static double Grad(int hash, double x, double y, double z)
    {
        int h = hash & 15;
        double u = h < 8 ? x : y, v = h < 4 ? y : h == 12 || h == 14 ? x : z;
        return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
    }

    static double Noise3(double x, double y, double z)
    {
        double fx = System.Math.Floor(x), fy = System.Math.Floor(y), fz = System.Math.Floor(z);
        int X = (int)fx & 255, Y = (int)fy & 255, Z = (int)fz & 255;
        x -= fx; y -= fy; z -= fz;
        double u = Fade(x), v = Fade(y), w = Fade(z);
        int A = perm[X] + Y, AA = perm[A] + Z, AB = perm[A + 1] + Z, B = perm[X + 1] + Y, BA = perm[B] + Z, BB = perm[B + 1] + Z;
        double r = Lerp(w, Lerp(v, Lerp(u, Grad(perm[AA], x, y, z), Grad(perm[BA], x - 1, y, z)),
                                   Lerp(u, Grad(perm[AB], x, y - 1, z), Grad(perm[BB], x - 1, y - 1, z))),
                           Lerp(v, Lerp(u, Grad(perm[AA + 1], x, y, z - 1), Grad(perm[BA + 1], x - 1, y, z - 1)),
                                   Lerp(u, Grad(perm[AB + 1], x, y - 1, z - 1), Grad(perm[BB + 1], x - 1, y - 1, z - 1))));
        return System.Math.Max(-1, System.Math.Min(1, r));
    }

    public static float Noise(float x, float y) { return (float)Noise3(x, y, 0.5); }
    public static float Noise(float x, float y, float z) { return (float)Noise3(x, y, z); }
    // The fourth coordinate shifts the point along a fixed slanted direction, so the noise moves smoothly with it.
    public static double Noise(Vector3 v, double w) { return Noise3(v.x + 0.31 * w, v.y + 0.57 * w, v.z + 0.83 * w); }
}
