/*
 * Easing curves that blend from one value to another as a progress fraction v goes from 0 to 1,
 * with float, Vector2 and Vector3 overloads of each curve. Every curve returns exactly from when v
 * <= 0 and exactly to when v >= 1, except Punch, which returns from at both ends. Between those
 * ends each method scales (to - from) by a curve factor and adds from, so the vector overloads
 * move every component by the same factor. The only shared state is the static func table, which
 * turns a Function value into the float curve of the same name. No call order is needed.
 */
using UnityEngine;

[System.Serializable]
public class Easing {
	[System.Serializable]
	public enum Function {
		Linear,
		Hermite,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InOutQuart,
		InQuint,
		OutQuint,
		InOutQuint,
		InSine,
		OutSine,
		InOutSine,
		InExpo,
		OutExpo,
		InOutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		Spring,
		Bounce,
		InBack,
		OutBack,
		InOutBack,
		Punch
	}

	/// <summary>
	/// Signature shared by the float curves: v is progress, and the result lies between from and to
	/// except where a curve overshoots.
	/// </summary>
	public delegate float MathFunction(float from, float to, float v);

	/// <summary>
	/// Entries follow the Function enum in the same order, so func[(int)someFunction] is the float
	/// curve of that name. The MathFunction signature picks the float overload of each overloaded
	/// name.
	/// </summary>
	[System.NonSerialized]
	public static readonly MathFunction[] func = new MathFunction[] {
		new MathFunction(Linear),
		new MathFunction(Hermite),
		new MathFunction(InQuad),
		new MathFunction(OutQuad),
		new MathFunction(InOutQuad),
		new MathFunction(InCubic),
		new MathFunction(OutCubic),
		new MathFunction(InOutCubic),
		new MathFunction(InQuart),
		new MathFunction(OutQuart),
		new MathFunction(InOutQuart),
		new MathFunction(InQuint),
		new MathFunction(OutQuint),
		new MathFunction(InOutQuint),
		new MathFunction(InSine),
		new MathFunction(OutSine),
		new MathFunction(InOutSine),
		new MathFunction(InExpo),
		new MathFunction(OutExpo),
		new MathFunction(InOutExpo),
		new MathFunction(InCirc),
		new MathFunction(OutCirc),
		new MathFunction(InOutCirc),
		new MathFunction(Spring),
		new MathFunction(Bounce),
		new MathFunction(InBack),
		new MathFunction(OutBack),
		new MathFunction(InOutBack),
		new MathFunction(Punch),
	};

	
	/// <summary>
	/// Example: from 10, to 20, v 0.25 gives 10 * 0.25 + 10 = 12.5.
	/// </summary>
	public static float Linear(float from, float to, float v) {
		return v <= 0.0 ? from : v >= 1.0 ? to : (to - from) * v + from; 
	}
			
	/// <summary>
	/// Uses the smoothstep factor 3v² - 2v³, which has zero slope at both ends; v = 0.5 gives 0.5
	/// of the span.
	/// </summary>
	public static float Hermite(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v * (3 - 2 * v) + from)); 
	}
			
	/// <summary>
	/// Factor v², so the motion starts slowly: v = 0.5 covers only 0.25 of the span.
	/// </summary>
	public static float InQuad(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v + from)); 
	}
			
	/// <summary>
	/// -v(v - 2) is 2v - v², the mirror of InQuad: v = 0.5 already covers 0.75 of the span.
	/// </summary>
	public static float OutQuad(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (-(to - from) * v * (v - 2) + from)); 
	}
			
	public static float InOutQuad(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    // Dividing by 0.5 maps v into [0, 2); values below 1 are the first half of the motion.
	    // Example: v 0.25 becomes 0.5, giving (to - from) / 2 * 0.25, which is 0.125 of the span.
	    v = v / 0.5f;
	    if (v < 1) return (to-from)/2*v*v + from;
	    // In the second half v is shifted into [0, 1), and the factor (v(v - 2) - 1) / -2 rises
	    // from 0.5 to 1, meeting the first half at the midpoint.
	    v--;
	    return -(to - from)/2 * (v*(v-2) - 1) + from;
	}
			
	public static float InCubic(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to-from)*v*v*v + from)); 
	}
			
	public static float OutCubic(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// Shifting v into (-1, 0) makes v³ + 1 rise from 0 to 1 with a steep start and a flat
		// finish.
		v--;
		return (to-from)*(v*v*v + 1) + from; 
	}
			
	public static float InOutCubic(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    // Same halving as InOutQuad. The second branch subtracts 2, so v lies in [-1, 0) and (v³ +
	    // 2) / 2 goes from 0.5 to 1.
	    v = v / 0.5f;
	    if (v < 1) return (to-from)/2*v*v*v + from;
	    v = v - 2;
	    return (to-from)/2*(v*v*v  + 2) + from;
	}
			
	public static float InQuart(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v * v * v + from));
	}
			
	public static float OutQuart(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// After the shift v⁴ falls from 1 to 0, so -(v⁴ - 1) rises from 0 to 1.
		v--;
		return -(to - from) * (v * v * v * v - 1) + from;
	}
			
	public static float InOutQuart(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    v = v / 0.5f;
		if (v < 1) return (to-from)/2*v*v*v*v + from;
	    // v - 2 lies in [-1, 0), so the factor -(v⁴ - 2) / 2 climbs from 0.5 to 1 as v nears 2.
	    v -= 2;
		return -(to - from)/2 * (v*v*v*v - 2) + from;
	}
			
	public static float InQuint(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v * v * v * v + from));
	}
			
	public static float OutQuint(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// Odd power keeps the sign of v, so (v⁵ + 1) runs from 0 to 1 over v in (-1, 0).
		v--;
		return (to - from) * (v * v * v * v * v + 1) + from;
	}
			
	public static float InOutQuint(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    // Quint version of the halved curve; the second half again ends at (0 + 2) / 2 = 1 of the
	    // span.
	    v = v / 0.5f;
	  	if (v < 1) return (to-from)/2*v*v*v*v*v + from;
	   	v = v - 2;
	    return (to-from)/2*(v*v*v*v*v + 2) + from;
	}
	
	/// <summary>
	/// 90 * Deg2Rad is π/2, so cos falls from 1 to 0 and the result moves from from to to. Written
	/// relative to to rather than from.
	/// </summary>
	public static float InSine(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((from - to) * Mathf.Cos(v * (90 * Mathf.Deg2Rad)) + to));
	}
			
	/// <summary>
	/// sin(vπ/2) rises from 0 to 1 with its steepest slope at the start.
	/// </summary>
	public static float OutSine(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * Mathf.Sin(v * (90 * Mathf.Deg2Rad)) + from));
	}
			
	/// <summary>
	/// (1 - cos(πv)) / 2 traces half a cosine wave: 0 at v = 0, 0.5 at v = 0.5, 1 at v = 1.
	/// </summary>
	public static float InOutSine(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (-(to - from) / 2 * (Mathf.Cos(Mathf.PI * v) - 1) + from));
	}
			
	/// <summary>
	/// 2^(10(v - 1)) is 2^-10, about 0.001 of the span, as v approaches 0, and 1 at v = 1; the v
	/// &lt;= 0 check returns exactly from.
	/// </summary>
	public static float InExpo(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * Mathf.Pow(2, 10 * (v - 1)) + from));
	}
			
	/// <summary>
	/// 1 - 2^(-10v) reaches about 0.999 of the span as v approaches 1; the v &gt;= 1 check returns
	/// exactly to.
	/// </summary>
	public static float OutExpo(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * (-Mathf.Pow(2, -10 * v) + 1) + from));
	}
			
	public static float InOutExpo(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    // After halving, the first half uses InExpo scaled to half the span. The second half
	    // subtracts 1, not 2, because the exponent -10v needs v in [0, 1).
	    v = v / 0.5f;
	    if (v < 1) {
	        return (to - from)/2 * Mathf.Pow(2, 10 * (v - 1)) + from;
	    }
	    // At the midpoint v - 1 is 0, so -1 + 2 gives a factor of 1, and half of that matches the
	    // first half's end value.
	    v = v - 1;
	    return (to - from)/2 * (-Mathf.Pow(2, -10 * v) + 2) + from;
	}
			
	/// <summary>
	/// 1 - sqrt(1 - v²) follows a quarter circle; v stays in (0, 1), so the square root never sees
	/// a negative argument.
	/// </summary>
	public static float InCirc(float from, float to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : -(to - from) * (Mathf.Sqrt(1 - v * v) - 1) + from);
	}
			
	public static float OutCirc(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// v moves into (-1, 0), keeping 1 - v² positive; sqrt(1 - v²) rises from 0 to 1.
		v--;
		return (to - from) * Mathf.Sqrt(1 - v * v) + from;
	}
			
	public static float InOutCirc(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    // Both halves are quarter circles at half scale. The second subtracts 2, so v is in [-1,
	    // 0) and (sqrt(1 - v²) + 1) / 2 goes from 0.5 to 1.
	    v = v / 0.5f;
	    if (v < 1)
	        return -(to - from)/2 * (Mathf.Sqrt(1 - v * v) - 1) + from;
	    v = v - 2;
	    return (to - from)/2 * (Mathf.Sqrt(1 - v * v) + 1) + from;

	}

	public static float Spring(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// Replaces v with a spring factor: a sine whose frequency grows with v³, damped by (1 -
		// v)^2.2, plus v, all scaled by 1 + 1.2(1 - v). Both extra terms vanish as v nears 1, so
		// the factor tends to 1. Example: v 0.5 gives about (0.721 * 0.218 + 0.5) * 1.6 ≈ 1.05,
		// already past to.
		v = (Mathf.Sin(v * Mathf.PI * (.2f + 2.5f * v * v * v)) * Mathf.Pow(1f - v, 2.2f) + v) * (1f + (1.2f * (1f - v)));
	    return from + (to - from) * v;
	}

	public static float Bounce(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// Four parabolas, each scaled by 7.5625, which is 2.75². The first reaches a factor of 1
		// exactly at v = 1/2.75.
		if (v < (1.0/2.75)) {
			return (to - from) * (7.5625f * v * v) + from;
		} else if (v < (2.0/2.75)) {
			// Each later parabola is centred between two bounce contacts, so its lowest point is
			// the added constant: 0.75, then 0.9375, then 0.984375. Example: at v = 1/2.75 the
			// offset is -0.5/2.75, and 7.5625 * 0.0331 + 0.75 gives 1, matching the first piece.
			v -= (1.5f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .75f) + from;
		} else if (v < (2.5/2.75)) {
			v -= (2.25f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .9375f) + from;
		} else {
			// The last piece ends at v = 1 with offset 0.125/2.75, giving 0.015625 + 0.984375 = 1.
			v -= (2.625f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .984375f) + from;
		}
	}
			
	/// <summary>
	/// Factor v²((s + 1)v - s) first dips below from, then rises to 1 at v = 1. With overshoot 1
	/// the dip bottoms near v ≈ 0.42 at about -0.1 of the span. Overshoot 0 makes s zero and the
	/// curve becomes InCubic.
	/// </summary>
	public static float InBackE(float from, float to, float v, float overshoot) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f * overshoot;
		return (to - from) * v * v * ((s + 1) * v - s) + from;
	}
			
	/// <summary>
	/// Fixes overshoot at 1, so s is 1.70158 and the three-argument form fits MathFunction.
	/// </summary>
	public static float InBack(float from, float to, float v) {
		return InBackE(from, to, v, 1f);
	}
        
	public static float OutBackE(float from, float to, float v, float overshoot) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f * overshoot;
		// Mirror of InBackE: with v in (-1, 0), v²((s + 1)v + s) + 1 passes above 1 before
		// settling at 1, so the value goes past to and comes back.
		v--;
		return (to - from) * (v * v * ((s + 1) * v + s) + 1) + from;
	}
			
	public static float OutBack(float from, float to, float v) {
		return OutBackE(from, to, v, 1f);
	}
			
	/// <summary>
	/// s is scaled by 1.525 in both halves, giving about 2.595. Each half is a back curve over half
	/// the span, and the second adds 2 so it continues from the midpoint.
	/// </summary>
	public static float InOutBack(float from, float to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f;
	    v = v / 0.5f;
		if (v < 1) {
			s *= 1.525f;
			return (to - from) / 2 * (v * v * ((s + 1) * v - s)) + from;
		}
		v -= 2;
		s *= 1.525f;
		return (to - from) / 2 * (v * v * ((s + 1) * v + s) + 2) + from;
	}

	/// <summary>
	/// Returns to from at both ends; in between it swings around from by up to about (max - from).
	/// Example: at v = 1/12, sin is 1 and 2^(-10/12) ≈ 0.561; divided by s this gives about 0.94 of
	/// (max - from).
	/// </summary>
	public static float Punch (float from, float max, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return from;
		// c sets the number of full sine cycles over v in [0, 1]: sin(2cπv) completes 3 of them,
		// each smaller than the last through the 2^(-10v) decay.
		int c = 3;
		float s = .5996f;
		return (max - from) * (Mathf.Pow(2, -10 * v) * Mathf.Sin(2 * c * v * Mathf.PI) / s) + from;
	}


	/// <summary>
	/// Vector2 overloads apply the float formulas to every component at once through
	/// vector-times-scalar arithmetic. Some are written with (from - to) and a negated factor,
	/// which gives the same values.
	/// </summary>
	public static Vector2 Linear(Vector2 from, Vector2 to, float v) {
		return v <= 0.0 ? from : v >= 1.0 ? to : (to - from) * v + from; 
	}
			
	public static Vector2 Hermite(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v * (3 - 2 * v) + from)); 
	}
			
	public static Vector2 InQuad(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v + from)); 
	}
			
	public static Vector2 OutQuad(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (-(to - from) * v * (v - 2) + from)); 
	}
			
	public static Vector2 InOutQuad(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v /= .5f;
		if (v < 1) return (to - from) / 2 * v * v + from;
		v--;
		// Same as the float InOutQuad: (from - to)(v(v - 2)/2 - 0.5) equals (to - from)/2 · (1 -
		// v(v - 2)).
		return (from - to) * (v * (v - 2) / 2 - .5f) + from;
	}
			
	public static Vector2 InCubic(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to-from)*(v*v*v) + from)); 
	}
			
	public static Vector2 OutCubic(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		return (to - from) * (v * v * v + 1) + from; 
	}
			
	public static Vector2 InOutCubic(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    v = v / 0.5f;
		if (v < 1) return (to - from) / 2 * v * v * v + from;
	    v = v - 2;
		// (v³/2 + 1) with v in [-1, 0) equals the float version's (v³ + 2)/2.
		return (to - from) * (v * v * v / 2 + 1) + from;
	}
			
	public static Vector2 InQuart(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (to - from) * (v * v * v * v) + from);
	}
			
	public static Vector2 OutQuart(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		// (from - to)(v⁴ - 1) is the float OutQuart with the sign moved into the vector
		// difference.
		return (from - to) * (v * v * v * v - 1) + from;
	}
			
	public static Vector2 InOutQuart(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    v = v / 0.5f;
		if (v < 1) return (to - from) / 2 * v * v * v * v + from;
		v -= 2;
		return  (from - to) * (v * v * v * v / 2 - 1) + from;
	}
			
	public static Vector2 InQuint(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * (v * v * v * v * v) + from));
	}
			
	public static Vector2 OutQuint(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		return (to - from) * (v * v * v * v * v + 1) + from;
	}
			
	public static Vector2 InOutQuint(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    v = v / 0.5f;
		if (v < 1) return (to - from) / 2 * v * v * v * v * v + from;
	    v -= 2;
		return (to - from) / 2 * (v * v * v * v * v + 2) + from;
	}
	
	public static Vector2 InSine(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((from - to) * Mathf.Cos(v * (90 * Mathf.Deg2Rad)) + to));
	}
			
	public static Vector2 OutSine(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * Mathf.Sin(v * (90 * Mathf.Deg2Rad)) + from));
	}
			
	public static Vector2 InOutSine(Vector2 from, Vector2 to, float v) {
		// cos(πv)/2 - 0.5 is negative, and multiplying by (from - to) gives the same motion as the
		// float InOutSine.
		return (v <= 0.0f) ? from : (v >= 1.0f) ? to : ((from - to) * (Mathf.Cos(Mathf.PI * v) / 2 - .5f) + from);
	}
			
	public static Vector2 InExpo(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * Mathf.Pow(2, 10 * (v - 1)) + from));
	}
			
	public static Vector2 OutExpo(Vector2 from, Vector2 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * (-Mathf.Pow(2, -10 * v) + 1) + from));
	}
			
	public static Vector2 InOutExpo(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v = v / .5f;
		// Halving is folded into the factor here; the second half subtracts 1 for the same reason
		// as the float version.
		if (v < 1) return (to - from) * (Mathf.Pow(2, 10 * (v - 1)) / 2) + from;
		v--;
		return (to - from) * (-Mathf.Pow(2, -10 * v) / 2 + 1) + from;
	}
			
	public static Vector2 InCirc(Vector2 from, Vector2 to, float v) {
		// (from - to)(sqrt(1 - v²) - 1) is the float InCirc with the minus sign moved into the
		// difference.
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (from - to) * (Mathf.Sqrt(1 - v * v) - 1) + from);
	}
			
	public static Vector2 OutCirc(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		return (to - from) * Mathf.Sqrt(1 - v * v) + from;
	}
			
	public static Vector2 InOutCirc(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v = v / .5f;
		if (v < 1) return (from - to) / 2 * (Mathf.Sqrt(1 - v * v) - 1) + from;
		v -= 2;
		return (to - from) / 2 * (Mathf.Sqrt(1 - v * v) + 1) + from;
	}

	public static Vector2 Spring(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v = (Mathf.Sin(v * Mathf.PI * (.2f + 2.5f * v * v * v)) * Mathf.Pow(1f - v, 2.2f) + v) * (1f + (1.2f * (1f - v)));
	    return from + (to - from) * v;
	}

	public static Vector2 Bounce(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		if (v < (1.0f/2.75f)) {
			return (to - from) * (7.5625f * v * v) + from;
		} else if (v < (2.0f/2.75f)) {
			v -= (1.5f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .75f) + from;
		} else if (v < (2.5f/2.75f)) {
			v -= (2.25f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .9375f) + from;
		} else {
			v -= (2.625f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .984375f) + from;
		}
	}
			
	/// <summary>
	/// The vector back curves keep s at 1.70158 and take no overshoot argument.
	/// </summary>
	public static Vector2 InBack(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f;
		return (to - from) * (v * v * ((s + 1) * v - s)) + from;
	}
			
	public static Vector2 OutBack(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f;
		v--;
		return (to - from) * (v * v * ((s + 1) * v + s) + 1) + from;
	}
			
	public static Vector2 InOutBack(Vector2 from, Vector2 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f;
	    v = (v / .5f);
		if (v < 1) {
			s *= (1.525f);
			return (to - from) * (0.5f * (v * v * (((s) + 1) * v - s))) + from;
		}
		v -= 2.0f;
		s *= (1.525f); 
		return (to - from) * (0.5f * (v * v * (((s) + 1) * v + s) + 2)) + from;
	}
		
	/// <summary>
	/// Like the float Punch, both ends return from. Each component oscillates toward its max
	/// component and back.
	/// </summary>
	public static Vector2 Punch (Vector2 from, Vector2 max, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return from;
		int c = 3;
		float s = .5996f;
		return (max - from) * (Mathf.Pow(2, -10 * v) * Mathf.Sin(2 * c * v * Mathf.PI) / s) + from;
	}
			
	/// <summary>
	/// Vector3 overloads repeat the Vector2 formulas term for term, so a change to one curve's
	/// formula must be made in the float, Vector2 and Vector3 versions to keep them alike.
	/// </summary>
	public static Vector3 Linear(Vector3 from, Vector3 to, float v) {
		return v <= 0.0 ? from : v >= 1.0 ? to : (to - from) * v + from; 
	}
			
	public static Vector3 Hermite(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v * (3 - 2 * v) + from)); 
	}
			
	public static Vector3 InQuad(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * v * v + from)); 
			
	}
			
	public static Vector3 OutQuad(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (-(to - from) * v * (v - 2) + from)); 
	}
			
	public static Vector3 InOutQuad(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v /= .5f;
		if (v < 1) return (to - from) / 2 * v * v + from;
		v--;
		// Equivalent to the float second half; at v = 0 after the shift the factor is -0.5, so the
		// value is from + 0.5(to - from).
		return (from - to) * (v * (v - 2) / 2 - .5f) + from;
	}
			
	public static Vector3 InCubic(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to-from)*(v*v*v) + from)); 
	}
			
	public static Vector3 OutCubic(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		return (to - from) * (v * v * v + 1) + from; 
	}
			
	public static Vector3 InOutCubic(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    v = v / 0.5f;
		if (v < 1) return (to - from) / 2 * v * v * v + from;
	    v = v - 2;
		return (to - from) * (v * v * v / 2 + 1) + from;
	}
			
	public static Vector3 InQuart(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (to - from) * (v * v * v * v) + from);
	}
			
	public static Vector3 OutQuart(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		// At v just above 1 the shifted v is near 0, so the factor (v⁴ - 1) is -1 and the value is
		// to.
		return (from - to) * (v * v * v * v - 1) + from;
	}
			
	public static Vector3 InOutQuart(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    v = v / 0.5f;
		if (v < 1) return (to - from) / 2 * v * v * v * v + from;
		v -= 2;
		return  (from - to) * (v * v * v * v / 2 - 1) + from;
	}
			
	public static Vector3 InQuint(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * (v * v * v * v * v) + from));
	}
			
	public static Vector3 OutQuint(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		return (to - from) * (v * v * v * v * v + 1) + from;
	}
			
	public static Vector3 InOutQuint(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
	    v = v / 0.5f;
		if (v < 1) return (to - from) / 2 * v * v * v * v * v + from;
	    v -= 2;
		return (to - from) / 2 * (v * v * v * v * v + 2) + from;
	}
			
	public static Vector3 InSine(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((from - to) * Mathf.Cos(v * (90 * Mathf.Deg2Rad)) + to));
	}
			
	public static Vector3 OutSine(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * Mathf.Sin(v * (90 * Mathf.Deg2Rad)) + from));
	}
			
	public static Vector3 InOutSine(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : (v >= 1.0f) ? to : ((from - to) * (Mathf.Cos(Mathf.PI * v) / 2 - .5f) + from);
	}
			
	public static Vector3 InExpo(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * Mathf.Pow(2, 10 * (v - 1)) + from));
	}
			
	public static Vector3 OutExpo(Vector3 from, Vector3 to, float v) {
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : ((to - from) * (-Mathf.Pow(2, -10 * v) + 1) + from));
	}
			
	public static Vector3 InOutExpo(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v = v / .5f;
		if (v < 1) return (to - from) * (Mathf.Pow(2, 10 * (v - 1)) / 2) + from;
		v--;
		return (to - from) * (-Mathf.Pow(2, -10 * v) / 2 + 1) + from;
	}
			
	public static Vector3 InCirc(Vector3 from, Vector3 to, float v) {
		// v stays in (0, 1), so the square root argument stays positive.
		return (v <= 0.0f) ? from : ((v >= 1.0f) ? to : (from - to) * (Mathf.Sqrt(1 - v * v) - 1) + from);
	}
			
	public static Vector3 OutCirc(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v--;
		return (to - from) * Mathf.Sqrt(1 - v * v) + from;
	}
			
	public static Vector3 InOutCirc(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		v = v / .5f;
		if (v < 1) return (from - to) / 2 * (Mathf.Sqrt(1 - v * v) - 1) + from;
		v -= 2;
		return (to - from) / 2 * (Mathf.Sqrt(1 - v * v) + 1) + from;
	}

	public static Vector3 Spring(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// Same spring factor as the float version, applied to the whole vector difference so all
		// axes overshoot together.
		v = (Mathf.Sin(v * Mathf.PI * (.2f + 2.5f * v * v * v)) * Mathf.Pow(1f - v, 2.2f) + v) * (1f + (1.2f * (1f - v)));
	    return from + (to - from) * v;
	}

	public static Vector3 Bounce(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		// Segment bounds use float literals here, unlike the double literals of the float Bounce;
		// the breakpoints are the same.
		if (v < (1.0f/2.75f)) {
			return (to - from) * (7.5625f * v * v) + from;
		} else if (v < (2.0f/2.75f)) {
			v -= (1.5f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .75f) + from;
		} else if (v < (2.5f/2.75f)) {
			v -= (2.25f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .9375f) + from;
		} else {
			v -= (2.625f/2.75f);
			return (to - from) * (7.5625f * (v) * v + .984375f) + from;
		}
	}
        
	public static Vector3 InBack(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f;
		return (to - from) * (v * v * ((s + 1) * v - s)) + from;
	}
			
	public static Vector3 OutBack(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f;
		v--;
		return (to - from) * (v * v * ((s + 1) * v + s) + 1) + from;
	}
			
	public static Vector3 InOutBack(Vector3 from, Vector3 to, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return to;
		float s = 1.70158f;
	    v = (v / .5f);
		if (v < 1) {
			s *= (1.525f);
			return (to - from) * (0.5f * (v * v * (((s) + 1) * v - s))) + from;
		}
		v -= 2.0f;
		s *= (1.525f); 
		// Second half of InOutBack: shifted v in [-1, 0) makes the inner factor end at 2, and half
		// of it is 1, which is to.
		return (to - from) * (0.5f * (v * v * (((s) + 1) * v + s) + 2)) + from;
	}

   
	/// <summary>
	/// Same damped three-cycle swing as the float Punch. The result at v = 1 is from, not max.
	/// </summary>
	public static Vector3 Punch (Vector3 from, Vector3 max, float v) {
		if (v <= 0.0f)
			return from;
		if (v >= 1.0f)
			return from;
		int c = 3;
		float s = .5996f;
		return (max - from) * (Mathf.Pow(2, -10 * v) * Mathf.Sin(2 * c * v * Mathf.PI) / s) + from;
	}
}
