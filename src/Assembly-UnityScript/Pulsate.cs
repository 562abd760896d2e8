/*
 * Pulses a light's range and a material colour between their starting values and the final values.
 * The pulse follows a cosine wave at speed cycles per second, starting from a random phase.
 */
using System;
using UnityEngine;

[Serializable]
public class Pulsate : MonoBehaviour
{
    public float speed;
    public float finalRange;
    public Color finalColor;
    /// <summary>
    /// The shader property name whose colour is pulsed.
    /// </summary>
    public string pulsedColor;
    float pulse;
    Light _light;
    Renderer _renderer;
    float initialRange;
    Color initialColor;

    public Pulsate()
    {
        speed = 1;
        finalRange = .1f;
        finalColor = Color.black;
        pulsedColor = "_Color";
    }

    void Start()
    {
        // A random start phase keeps many pulsing objects out of step.
        pulse = UnityEngine.Random.value;
        _light = light;
        if (_light)
            initialRange = _light.range;
        _renderer = renderer;
        if (_renderer)
            initialColor = _renderer.material.GetColor(pulsedColor);
    }

    void Update()
    {
        pulse += speed * Time.deltaTime;
        // blend is 1 at whole values of pulse, where the final values apply, and 0 halfway
        // between, where the starting values apply.
        float blend = Mathf.Cos(2 * Mathf.PI * pulse) * .5f + .5f;
        if (_light)
            _light.range = Mathf.Lerp(initialRange, finalRange, blend);
        if (_renderer)
            _renderer.material.SetColor(pulsedColor, Color.Lerp(initialColor, finalColor, blend));
    }
}
