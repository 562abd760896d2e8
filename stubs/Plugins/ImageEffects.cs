// Stand-in for Unity Pro's image effects SSAOEffect, FXAA3 and BloomAndFlares: nothing is drawn, so they are plain behaviours the code enables and disables; see README.md.
using UnityEngine;

public class SSAOEffect : MonoBehaviour { }
public class FXAA3 : MonoBehaviour { }
public class BloomAndFlares : MonoBehaviour { }
