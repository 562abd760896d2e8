/*
 * Shows every monster type from the scene's Dungeon as a grid of posed, inert models, both in play
 * mode and in the editor. Enabling the component starts MakeMonsters, which copies and sorts the
 * dungeon's monster types by race, level and name. It then spawns one model per type that is not
 * excluded, strips its creature, item and AI components, hides it from the hierarchy and from
 * saving, and parents it here. The spawned objects are kept in generated, which OnDisable destroys
 * and clears, so each enable rebuilds the grid from scratch.
 */
using UnityEngine;
using System.Collections;
using System;


[ExecuteInEditMode()]
public class AllCreatures : MonoBehaviour
{
    public Vector3 startPos = new Vector3(-4, 0, -4);
    public Vector2 spacing = new Vector2(2, 3);
    public int columns = 5;
    public bool dead;
    public bool equipped;
    public bool vertical;
    public string[] exclude;
    public bool xyzSizeGizmo = true;


    /// <summary>
    /// Filled by MakeMonsters with the sorted copy of the dungeon's monster types.
    /// </summary>
    [NonSerialized]
    public MonsterType[] types;
    private Dungeon dungeon;
    /// <summary>
    /// Every spawned model, in spawn order; null until MakeMonsters runs and again after OnDisable
    /// clears it.
    /// </summary>
    private GameObject[] generated;
        
    /// <summary>
    /// Depth-first, so the object and every descendant get the same flags.
    /// </summary>
    public virtual void SetHideFlagsRecursively(GameObject go, HideFlags hf)
    {
        go.hideFlags = hf;
        foreach (Transform t in go.transform)
        {
            var go2 = t.gameObject;
            SetHideFlagsRecursively(go2, hf);
        }
    }

    /// <summary>
    /// Children are destroyed before the object itself.
    /// </summary>
    public virtual void DestroyImmediateRecursively(GameObject go)
    {
        foreach (Transform t in go.transform)
        {
            var go2 = t.gameObject;
            DestroyImmediateRecursively(go2);
        }

        DestroyImmediate(go);
    }

    public virtual void OnDisable()
    {
        // Clearing the array lets OnDisable run again without touching objects that are already
        // destroyed.
        if (generated != null)
        {
            foreach (GameObject go in generated)
            {
                DestroyImmediateRecursively(go);
            }

            generated = null;
        }
    }

    public virtual void OnEnable()
    {
        StartCoroutine(MakeMonsters());
    }

    /// <summary>
    /// Comparison for Array.Sort that orders by race, then by level, then by name.
    /// </summary>
    public virtual int ByRace(MonsterType a, MonsterType b)
    {
        int res;
        res = a.race.CompareTo(b.race);
        if (res == 0)
        {
            res = a.level.CompareTo(b.level);
            if (res == 0)
            {
                    res = a.name.CompareTo(b.name);
            }
        }

        return res;
    }

    public virtual IEnumerator MakeMonsters()
    {
        if (Application.isPlaying)
        {
            // In play mode the Dungeon may not exist yet, so this waits a frame at a time until
            // Dungeon.instance is set.
            while (!Dungeon.instance) {
                yield return null;
            }

            dungeon = Dungeon.instance;
        }
        else
        {
            // In edit mode there is no instance yet, so the dungeon is looked up by the scene
            // object's name.
            dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
        }

        RandomStream r = RandomStream.TimeDependent();
        Vector3 pos = startPos;
        int cols = 0;
        // Sorting a separate array leaves the order of dungeon.monsterTypes unchanged.
        types = new MonsterType[dungeon.monsterTypes.Length];
        for (int i = 0; i < dungeon.monsterTypes.Length; i++)
        {
            types[i] = dungeon.monsterTypes[i];
        }

        Array.Sort(types, ByRace);
        generated = new GameObject[0];
        for (int i = 0; i < types.Length; i++)
        {
            var mt = types[i];
            // Excluded names and names starting with an underscore are skipped before the position
            // advances, so they leave no gap in the grid.
            if (Array.IndexOf(exclude, mt.name) >= 0 || mt.name.StartsWith("_") == true)
            {
                continue;
            }

            GameObject monster = null;
            Creature c = null;
            if (Application.isPlaying)
            {
                // The time-dependent stream feeds Generate, so equipment and looks may differ on
                // each enable.
                monster = mt.Generate(transform.TransformPoint(pos), r, equipped && Application.isPlaying).gameObject;
            }
            else
            {
                GameObject pref = mt.GetPrefab();
                if (!pref)
                {
                    Debug.LogError("No prefab for " + mt.name);
                }

                monster = Instantiate(pref, transform.TransformPoint(pos), Quaternion.identity) as GameObject;
            }

            c = monster.GetComponent<Creature>();
            Animation animation;
            animation = monster.GetComponentInChildren(typeof(Animation)) as Animation;
            if (animation)
            {
                if (Application.isPlaying)
                {
                    animation.Play();
                }
                else
                {
                    // Animations do not play in edit mode, so the idle clip, or fly when there is
                    // no idle state, is sampled a quarter of the way through to give a static
                    // pose.
                    String childName = "idle";
                    if (!animation[childName])
                    {
                        childName = "fly";
                    }

                    if (animation[childName])
                    {
                        animation[childName].normalizedTime = 0.25f;
                        animation[childName].enabled = true;
                        animation.Sample();
                    }
                    else
                    {
                        Debug.LogError("No idle for " + monster.name, monster);
                    }
                }
            }

            if (dead && Application.isPlaying)
            {
                StartCoroutine(c.DeathEffects(Vector3.zero));
            }
                
            // Items, the creature and its AI are removed so the model is only a display and runs
            // no game logic.
            foreach (var comp in c.GetComponentsInChildren<Item>())
            {
                if (!dead)
                {
                    comp.rigidbody.isKinematic = true;
                }

                DestroyImmediate(comp);
            }

            DestroyImmediate(c);
            DestroyImmediate(monster.GetComponent<MonsterAI>());
            // Hidden and not saved, so models built in the editor never end up in the scene file.
            SetHideFlagsRecursively(monster, HideFlags.HideAndDontSave);
            monster.transform.parent = transform;
            // Appends by building a new array on each spawn.
            generated = Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(GameObject), generated, new GameObject[] {monster}) as GameObject[];
                
            // The last type needs no advance, and the guard keeps types[i + 1] in range.
            if (i < types.Length - 1)
            {
                cols++;
                pos.x += spacing.x;
                // With columns at 0 a new row starts whenever the next type's race differs.
                // Otherwise, with columns 5, cols passes 5 after the sixth model, so each row
                // holds six.
                if ((columns == 0 && types[i + 1].race != mt.race) ||
                    (columns != 0 && cols > columns))
                {
                    cols = 0;
                    pos.x = startPos.x;
                    // Rows step up along y when vertical is set, otherwise back along z.
                    if (vertical)
                    {
                        pos.y += spacing.y;
                    }
                    else
                    {
                        pos.z += spacing.y;
                    }
                }
            }
        }
    }
}
