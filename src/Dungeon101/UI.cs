using UnityEngine;

public partial class UI : MonoBehaviour {
}
