/*
 * Spawns drifting cloud-shadow objects above the world and keeps their number constant. Start
 * creates a number of clouds scaled by world size and cloudFrequency. Each frame, Update moves
 * every cloud along its direction and replaces any cloud whose bounds IsInWorld rejects.
 * CreateInstance picks a random prefab entry, position, yaw and drift direction, then starts a
 * fade-in. A rejected cloud is faded out by the same Fade coroutine and destroyed only when that
 * fade ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

public class CloudShadowSystem : ManagerBehaviour<CloudShadowSystem>
{
    [Header("Configuration")]
    public CloudShadowPrefabEntry[] entries;
    public float cloudFrequency = 1f;

    private List<CloudShadowInstance> instances;

    public void Start()
    {
        instances = new List<CloudShadowInstance>();
        // Cloud count grows linearly with world size. SizeIndex 4096 with cloudFrequency 1 gives 4
        // clouds, and SizeIndex 1000 gives ceil(0.98) = 1, so any positive size and frequency
        // yield at least one.
        int count = Mathf.CeilToInt((World.SizeIndex / 1024f) * cloudFrequency);
        for (int i = 0; i < count; i++)
        {
            CreateInstance();
        }
    }

    public void Update()
    {
        // Removals are collected first because instances cannot change while the foreach is
        // enumerating it.
        var toRemove = new List<CloudShadowInstance>();
        foreach (var instance in instances)
        {
            // dir has unit length, so a cloud moves one world unit per second, and its bounds
            // follow the new position before the world check.
            instance.obj.transform.position += Time.deltaTime * instance.dir;
            instance.bounds.center = instance.obj.transform.position;
            if (!IsInWorld(instance.bounds))
            {
                toRemove.Add(instance);
            }
        }

        foreach (var instance in toRemove)
        {
            StartCoroutine(Fade(instance, true, () =>
            {
                Destroy(instance.obj);
            }));
            // The cloud leaves the list at once, so Update stops moving and checking it during its
            // fade-out, and the replacement keeps the count constant.
            instances.Remove(instance);
            CreateInstance();
        }
    }

    private bool IsInWorld(Bounds bounds)
    {
        return true;
    }

    private void CreateInstance()
    {
        var randEntry = Utils.RandomItem(entries);
        var worldPosition = World.Pos(UnityEngine.Random.Range(0, World.SizeIndex));
        // Every cloud sits at the same height, 11 levels up, whatever terrain lies under its
        // random tile.
        worldPosition.y = 11 * World.Height.levelHeight;
        // The entry's size.x and size.y become the X and Z extents, and Y is a thin 0.1 slab.
        var cloudBounds = new Bounds(worldPosition, new Vector3(randEntry.size.x, 0.1f, randEntry.size.y));

        if (!IsInWorld(cloudBounds))
        {
            CreateInstance();
            return;
        }

        // Both direction components come from Random.value in [0,1], so every cloud drifts toward
        // positive X and Z; normalizing keeps the speed the same whatever values are drawn.
        var res = new CloudShadowInstance()
        {
            obj = Instantiate(randEntry.prefab),
            dir = new Vector3(UnityEngine.Random.value, 0, UnityEngine.Random.value).normalized,
            bounds = cloudBounds
    };
        res.meshRenderer = res.obj.GetComponent<MeshRenderer>();
        res.obj.transform.position = worldPosition;
        res.obj.transform.rotation = Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(0f, 359f), 0));
        res.obj.transform.parent = SceneFolders.GetFolder("Clouds", transform);

        instances.Add(res);
        StartCoroutine(Fade(res, false));
    }

    private IEnumerator Fade(CloudShadowInstance instance, bool dir = true, Action onFadeDone = null)
    {
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        // With dir true it fades out from 1 to 0, and with false it fades in from 0 to 1. It moves
        // in steps of 0.1 every 0.1 seconds: ten steps, about one second, stopping once alpha is
        // within 0.05 of the target.
        float alpha = dir ? 1 : 0;
        float target = 1 - alpha;
        while (Mathf.Abs(alpha - target) > 0.05f)
        {
            yield return new WaitForSeconds(0.1f);
            alpha += 0.1f * (dir ? -1f : 1f);
            // A MaterialPropertyBlock sets _Alpha for this renderer only and leaves the shared
            // prefab material unchanged.
            propertyBlock.SetFloat("_Alpha", alpha);
            instance.meshRenderer.SetPropertyBlock(propertyBlock);
        }
        onFadeDone?.Invoke();
    }

    [System.Serializable]
    public class CloudShadowPrefabEntry
    {
        public GameObject prefab;
        public Vector2 size;
    }

    public class CloudShadowInstance
    {
        public GameObject obj;
        public MeshRenderer meshRenderer;
        public Vector3 dir;
        public Bounds bounds;
    }
}
