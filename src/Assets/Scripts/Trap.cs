/*
 * Floor trap that stays hidden until a creature on the player layer enters its trigger. The first
 * hit reveals the pit, blasts the rigidbodies under the hole, and later sinks and removes the
 * listed debris. The creature's effect is applied one frame after each hit. Initialize has to run
 * before Update or Activate, since it finds the Revealed, Hidden and Hole children and moves the
 * hole and collider to one of three slots. Each hit uses up one activation, and the particles stop
 * once none remain. SerializeTo and Deserialize carry the slot, the reveal state, the remaining
 * uses and the cooldown through a TextTree.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Trap : MonoBehaviour {
    public GameObject[] destroyAfterReveal;
    public float destroyDelay = 3f;
    public GameObject effect;
    public string label;
    public float offScreenHitChance = 0.15f;
    /// <summary>
    /// -1 means no slot has been chosen, and Initialize then picks one; slots 0-2 correspond to
    /// Cover1-Cover3.
    /// </summary>
    public int trapPosition = -1;
    [System.NonSerialized]
    public bool isRevealed;
    public int activations = 3;

    [System.NonSerialized]
    static readonly public float holeSpacing = 8f/7;
    [System.NonSerialized]
    static readonly public Vector3 holdExplosionOffset = new Vector3(holeSpacing/2, -0.1f, 1);
    /// <summary>
    /// Compared with Player.creature.time, so the cooldown follows the player's game time.
    /// </summary>
    private float nextActivationTime;

    public const float resetTime = 0.5f;

    [System.NonSerialized]
    public Texture texture;

    ParticleEmitter[] particleEmitters;
    Transform hole;

    Transform hidden, revealed;

    public virtual void Awake() {
        // Replaces the prefab reference with a new copy parented to this trap, so each trap owns
        // its own effect object.
        effect = (GameObject) Object.Instantiate(effect);
        effect.transform.parent = transform;
        particleEmitters = GetComponentsInChildren<ParticleEmitter>(true);
        if (particleEmitters.Length > 0) texture = particleEmitters[0].renderer.sharedMaterial.mainTexture;
    }

    public virtual void SerializeTo(TextTree t) {
        t.Add("trapPosition", trapPosition);
        t.Add("isRevealed", isRevealed);
        t.Add("activations", activations);
        t.Add("nextActivationTime", nextActivationTime, 0);
    }

    public virtual void Deserialize(TextTree t) {
        // These defaults match the values that SerializeTo skips: a zero int, a false flag or a
        // zero time writes no key and reads back as zero or false.
        trapPosition = t.GetInt("trapPosition");
        isRevealed = t.GetBoolean("isRevealed");
        activations = t.GetInt("activations");
        nextActivationTime = t.GetFloat("nextActivationTime", 0);
        // Debris from an earlier reveal is destroyed at once instead of playing the sinking again.
        if (isRevealed)
            foreach (var go in destroyAfterReveal)
                Destroy(go);
        UpdateParticles();
    }

    public virtual void Initialize(int depth, RandomStream rnd) {
        revealed = transform.Find("Revealed");
        hidden = transform.Find("Hidden");
        hole = revealed.Find("Hole");
        if (trapPosition < 0) trapPosition = rnd.Next(3);
        // Moves the hole and the box collider's center along x by trapPosition slots; slot 1
        // shifts both by 8/7.
        float xcenter = hole.transform.position.x + trapPosition*holeSpacing;
        var z = hole.transform.position;
        z.x = xcenter;
        hole.transform.position = z;
        xcenter = (collider as BoxCollider).center.x + trapPosition*holeSpacing;
        z = (collider as BoxCollider).center;
        z.x = xcenter;
        (collider as BoxCollider).center = z;
        ShowAndHide();
    }

    public virtual void ShowAndHide() {
        revealed.gameObject.SetActive(isRevealed);
        hidden.gameObject.SetActive(!isRevealed);
        if (isRevealed) {
            // Every cover except the one over the chosen slot stays visible, which leaves that
            // slot open.
            revealed.Find("Cover1").gameObject.SetActive(trapPosition != 0);
            revealed.Find("Cover2").gameObject.SetActive(trapPosition != 1);
            revealed.Find("Cover3").gameObject.SetActive(trapPosition != 2);
        }
    }

    public virtual void Update() {
        // Reapplies visibility whenever Revealed or Hidden no longer matches isRevealed, for
        // example after Deserialize changes the flag.
        if (isRevealed != revealed.gameObject.activeSelf || isRevealed == hidden.gameObject.activeSelf)
            ShowAndHide();
    }

    public virtual void OnTriggerEnter(Collider other) {
        bool inTrapMask = other.gameObject.layer == Layers.Player;
        // The cooldown is half a second: a hit at time 10 allows the next one only after 10.5.
        if (inTrapMask && Player.creature.time > nextActivationTime) {
            nextActivationTime = (float)(Player.creature.time + resetTime);
            Activate(other.GetComponent<Creature>());
        }
    }

    public virtual bool InRange(Vector3 p) {
        var d = hole.transform.position-p;
        // The window is centered 1.18 right of the hole: a point counts when its x is within 0.25
        // of that center and its y is above the hole's y minus 0.5.
        d.x += 1.18f;
        return d.y<0.5f && d.x>-0.25f && d.x<0.25f;
    }

    public virtual bool InRange(Creature c) {
        return InRange(c.transform.position);
    }

    public virtual void Activate(Creature c) {
        if (!c) return;
        // Levitating creatures, creatures with gravity below 1, dead creatures and a used-up trap
        // all stop here, before any message or reveal.
        if (c.levitation.On() || c.gravity < 1f) return;
        if (c.IsDead()) return;
        if (activations <= 0) return;
        if (Player.CanSee(c))
            UI.DoQuickMessage(c.I()+" "+c.PluralVerb("step")+" on "+(!isRevealed? "a " : "the ")+label);
        if (!isRevealed) {
            if (Player.CanSee(c) || c.IsPlayer()) Player.Interrupt();
            isRevealed = true;
            ShowAndHide();
            // Pushes every rigidbody under the hole away from a point offset by
            // holdExplosionOffset, with force 600 and radius 2.
            Vector3 blastLocation = hole.transform.position + holdExplosionOffset;
            var rigidbodies = hole.GetComponentsInChildren<Rigidbody>();
            foreach (var r in rigidbodies)
                r.AddExplosionForce(600, blastLocation, 2, 0.5f);
            StartCoroutine(DestroyStuffLater());
        }
        // Runs for every accepted hit, the first one and later ones; the effect itself waits in
        // TriggerFor.
        StartCoroutine(TriggerFor(c));
    }

    IEnumerator TriggerFor(Creature c) {
        // The count is checked again because several hits can be queued before any of them
        // decrements it.
        if (activations <= 0) yield break;
        yield return null;
        if (c) new EffectInput(c).Activate(effect);
        --activations;
        UpdateParticles();
    }

    public virtual void UpdateParticles() {
        if (activations <= 0) {
            foreach (var pe in particleEmitters) pe.emit = false;
            // Emptying the array makes later calls do nothing.
            particleEmitters = new ParticleEmitter[0];
        }
    }

    public virtual IEnumerator DestroyStuffLater() {
        yield return new WaitForSeconds(destroyDelay);
        float dropSpeed = 0.05f;
        foreach (var go in destroyAfterReveal)
            go.rigidbody.isKinematic = true;
        // Sinks the debris by 0.05 units per second until it has dropped 0.2, about four seconds,
        // and then destroys it.
        for (float dy = 0; dy > -0.2f; dy -= Time.deltaTime * dropSpeed) {
            foreach (var go in destroyAfterReveal) {
                var position = go.transform.position;
                position.y = go.transform.position.y - Time.deltaTime * dropSpeed;
                go.transform.position = position;
            }
            yield return null;
        }
        foreach (var go in destroyAfterReveal) Destroy(go);
    }
}
