/*
 * Drives small animation, rotation and audio-visual effects from Unity components on the same
 * object. SillyDance plays every animation state at once and reweights them each frame from
 * simplex noise over time. SillyDanceRotation swings the local rotation around its starting angles
 * by a noise-scaled offset. SoundSpectrum samples the listener's audio spectrum on a timer and
 * maps each frequency bin onto one particle, either resizing a fixed set or appending a new row
 * each period. TestMusic shows a button that seeks the attached audio source and plays it, with
 * the current position.
 */
using System;
using System.Collections;

using UnityEngine;

using Object = UnityEngine.Object;

[Serializable]
public class SillyDance : MonoBehaviour
{
    public void Start()
    {
        int t = 0;
        foreach (AnimationState anim in animation)
        {
            // Each state gets its own layer because Play stops other animations in the same layer
            // by default; with distinct layers all clips run together and are mixed by weight.
            anim.layer = t++;
            animation.Play(anim.name);
        }
    }

    public void Update()
    {
        int t = 0;
        foreach (AnimationState anim in animation)
        {
            // Each state reads the noise at a different first coordinate (0, 10, 20...), so the
            // weights move independently; a sample of 0.5 gives a weight of (0.5 + 1) / 3 = 0.5.
            anim.weight = (SimplexNoise.Noise(t++*10, Time.time) + 1)/3;
        }
    }
}

[Serializable]
public class SillyDanceRotation : MonoBehaviour
{
    public Vector3 rotation = new Vector3(0, 720, 0);
    /// <summary>
    /// Captured once in Start so Update offsets from a fixed base instead of accumulating rotation
    /// frame by frame.
    /// </summary>
    private Vector3 initRot;
    public float speed = 0.1f;
    public void Start()
    {
        initRot = transform.localRotation.eulerAngles;
    }

    public void Update()
    {
        // The first noise coordinate is fixed, so only time drives the swing and speed scales how
        // fast it moves; a sample of 0.25 with the default rotation adds a 180 degree yaw.
        Vector3 rot = initRot + rotation * SimplexNoise.Noise(123, Time.time * speed);
        transform.localRotation = Quaternion.Euler(rot);
    }
}

[Serializable]
public class SoundSpectrum : MonoBehaviour
{
    public int sampleCount = 64;
    public int channel;
    public FFTWindow window;
    public Vector3 particleSpread = new Vector3(10, 0, 0);
    public bool addParticles;
    public float updatePeriod = 0.1f;
    public int maxParticles = 1000;
    private float[] samples;
    /// <summary>
    /// Runs as a coroutine for the object's lifetime, refreshing once every updatePeriod seconds.
    /// </summary>
    public IEnumerator Start()
    {
        samples = new float[sampleCount];
        // Automatic emission is switched off so particles appear only through the Emit calls
        // below.
        particleEmitter.emit = false;

        // In resize mode one particle per bin is emitted once here and reused on every later
        // update.
        if (!addParticles)
            particleEmitter.Emit(sampleCount);

        while (true)
        {
            yield return new WaitForSeconds(updatePeriod);

            AudioListener.GetSpectrumData(samples, channel, window);
            if (addParticles)
            {
                int oldC = particleEmitter.particleCount;

                // A new batch is added only if it fits; with 64 samples and a limit of 1000,
                // fifteen batches (960) fit and the sixteenth (1024) is skipped.
                if (oldC + sampleCount <= maxParticles)
                {
                    particleEmitter.Emit(sampleCount);

                    Particle[] p = particleEmitter.particles;

                    for (int i = 0; i < sampleCount; i++)
                    {
                        // Bin i sits at fraction i / sampleCount along particleSpread, so bin 32
                        // of 64 lands at (5, 0, 0) by default; its size is the raw spectrum value.
                        p[oldC + i].position = particleSpread * i / sampleCount;
                        p[oldC + i].size = samples[i];
                    }
                    particleEmitter.particles = p;
                }
            }
            else
            {
                float v = AudioListener.volume;
                // Guards the division below when the listener is muted.
                if (v == 0) v = 0.001f;

                Particle[] p = particleEmitter.particles;
                // If particles have expired and fewer than sampleCount remain, the frame is
                // skipped and logged instead of indexing past the array.
                if (p.Length >= sampleCount)
                {
                    for (int i = 0; i < sampleCount; i++)
                    {
                        // Size scales with the bin value relative to the listener volume; energy
                        // depends only on the bin index, so bin 0 gets minEnergy and bin 32 of 64
                        // sits halfway.
                        p[i].size = Mathf.Lerp(particleEmitter.minSize, particleEmitter.maxSize, samples[i] / v);
                        p[i].energy = Mathf.Lerp(particleEmitter.minEnergy, particleEmitter.maxEnergy, (float)i / sampleCount);
                    }
                    particleEmitter.particles = p;
                }
                else
                    Debug.Log(p.Length + " particles vs. sampleCount=" + sampleCount);
            }
        }
    }
}

[Serializable]
public class TestMusic : MonoBehaviour
{
    public float time;
    public void OnGUI()
    {
        if (GUILayout.Button("Play", GUILayout.Width(200)))
        {
            // Seeks to the time set in the inspector before each play.
            audio.time = time;
            audio.Play();
        }
        GUILayout.Label(audio.time + "s");
        GUILayout.Label(audio.timeSamples + " samples");
    }
}
