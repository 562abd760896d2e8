/*
 * A seeded pseudo-random stream: one linear congruential step over a 48-bit state feeds every
 * draw, so a stream rebuilt from the same seed, or from State() through FromState, repeats the
 * same sequence. The integer, float, direction and chance draws all advance that one shared state.
 * The dice methods parse definitions such as "2d6+3", either rolling them or, without any stream,
 * taking their lowest or highest total.
 */
using System;
using UnityEngine;

[Serializable]
public class RandomStream
{
	private ulong state = 1;

	private RandomStream (){
	}

	public RandomStream(int cede) {
 		// The arithmetic is 32-bit unsigned, so a large seed wraps before it becomes the state.
 		state = (uint)cede*2+1234567;
 		if ((int)state==0) state = 1;
 	}

 	public virtual string State (){
 		return state.ToString();
 	}
 	public static RandomStream FromState ( string s  ){
 		RandomStream rs = new RandomStream();
 		rs.state = ulong.Parse(s);
 		return rs;
 	}
 	public static RandomStream TimeDependent (){
 		// Unity seeds its own generator from the clock at start up
 		return new RandomStream(UnityEngine.Random.Range(0, int.MaxValue));
 	}

 	public virtual int Next (){
 		state = (ulong)((long)(state*25214903917+11)%281474976710656);// 1<<48
 		// Takes bits 16 to 30 of the state, giving 0..32767.
 		return (int)((state>>16)%32768);
 	}
 	public virtual int Next ( int range  ){
 		// range must be above zero, and results can be no finer than 0..32767 allows.
 		return Next()%range;
 	}
 	public virtual int Next ( int min ,  int overMax  ){
 		return Next(overMax-min)+min;
 	}
 	public virtual T Next<T> ( T[] a ){
 		return a[Next(a.Length)];
 	}

 	public virtual double NextDouble (){
 		state = (ulong)((long)(state*25214903917+11)%281474976710656);// 1<<48
 		return (state%281474976710656)/281474976710656.0;// 1<<48
 	}
 	public virtual float NextSingle (){
 		return (float)NextDouble();
 	}
 	public virtual float NextSingle (float min, float max){
 		return min + (max-min)*NextSingle();
 	}
 	// true with the chance that an event happening 'rate' times a second on average happens within dt
 	public virtual bool PerSecond (float rate, float dt){
 		return NextDouble() < 1 - Math.Exp(-rate*dt);
 	}
 	public virtual Vector3 Direction (){
 		return new Vector3((float)(NextDouble()-0.5f),(float)(NextDouble()-0.5f),(float)(NextDouble()-0.5f)).normalized;
 	}
 	/// <summary>
 	/// With chance 1/backoff the result moves d away from expect; d grows by one for each further
 	/// 1/backoff hit, until it spans the farther bound. A coin then picks the side, and the result
 	/// is clamped to min or max.
 	/// </summary>
 	public virtual int Exp (int expect, int backoff, int min, int max){
 		int val;
 		if (Next(backoff)==0){
 			int d = 1;
 			while (d < expect-min || d < max-expect){
		 		if (Next(backoff)!=0) break;
		 		d++;
		 	}
		 	val = Next(2)!=0 ? expect+d >= max ? max : expect+d : expect-d <= min ? min : expect-d;
 		} else {
 			val = expect;
 		}
 		return val;
 	}
 	public virtual int d (int simple){
		 	return Next(simple)+1;
 	}

 	public virtual float DiceOrInf (string def){
 		return def.StartsWith("Inf") ? float.PositiveInfinity : Dice(def); 	
 	}
 	public virtual int Dice (string def){
 		return Dice(this, def, 0);
 	}
 	public static int DiceMin (string def){
 		return Dice(null, def, -1);
 	}
 	public static int DiceMax (string def){
 		return Dice(null, def, 1);
 	}
 	public static float DiceAverage (string def){
 		return (DiceMin(def)+DiceMax(def))/2f;
 	}
 	/// <summary>
 	/// force 0 rolls each die with rs; -1 and 1 take each die's lowest or highest, reversed for
 	/// subtracted terms. Trace "2d6+3": two six-sided dice, then a plain 3, so DiceMin gives 2+3=5
 	/// and DiceMax gives 12+3=15.
 	/// </summary>
 	private static int Dice (RandomStream rs, string def, int force){
 		var l = def.Length;
 		var val = 0;
 		var i = 0;
 		while (i<l){
 			var q = 0;
 			var neg = false;
 			if (def[i]=='+') i++;
 			else if (def[i]=='-'){
 				neg = true;
 				i++;
 			}
 			while (i<l && Char.IsDigit(def[i])){
 				q = q*10 + (int)Char.GetNumericValue(def[i]);
 				i++;
 			}
 			int k;
 			if (i==l || def[i]=='+' || def[i]=='-'){
 				k = 1;
 			} else if (def[i]!='d'){
 				Debug.LogError("Invalid dice definition "+def);
 				i++;
 				continue;
 			} else {
 				i++;
 				if (q==0) q = 1;
 				k = 0;
 				while (i<l && Char.IsDigit(def[i])){
 					k = k*10 + (int)Char.GetNumericValue(def[i]);
 					i++;
 				}
 			}
 			if (k==1){
 				val = neg ? val-q : val+q;
 			} else {
 				for (var j = 0; j<q; j++){
 					var d = (force!=0 ? force==-1==neg ? k : 1 : rs.Next(k)+1);
 					val = neg ? val-d : val+d;
 				}
 			}
 			if (i<l && def[i]!='+' && def[i]!='-'){
 				Debug.LogError("Invalid dice definition "+def);
 				i++;
 				continue;
 			}
 		}
 		return val;
 	}
 }
