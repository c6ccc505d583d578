/*
 * Spawns a one-shot particle effect and removes it when done. Create loads the asset, instantiates
 * it under parent, and can copy a transform's world pose and keep following it in LateUpdate. It
 * also makes sure a OneshotPtcl component holds the callback. Update waits out startDelay, then,
 * once the particle has stopped, runs the callback and destroys the object.
 */
using System;
using UnityEngine;

public class OneshotPtcl : MonoBehaviour
{
    public delegate void OnFinish();

    private OneshotPtcl.OnFinish callback;

    public float startDelay;

    private float currentStartDelay;

    private Transform constraint;

    private ParticleSystem particle;

    public static OneshotPtcl Create(string assetName, GameObject parent, Transform transform = null, OneshotPtcl.OnFinish callback = null, bool constraintToTransform = false)
    {
        GameObject gameObject = ResourceManager.Instance.LoadABAsset<GameObject>(assetName);
        if (gameObject == null)
        {
            // A failed load returns null before anything is instantiated.
            return null;
        }
        gameObject = UnityEngine.Object.Instantiate<GameObject>(gameObject);
        // worldPositionStays false keeps the prefab's local pose under parent; a given transform
        // then overrides it in world space.
        gameObject.transform.SetParent(parent.transform, false);
        if (transform != null)
        {
            gameObject.transform.position = transform.position;
            gameObject.transform.rotation = transform.rotation;
        }
        // A component already on the prefab is reused and keeps its startDelay.
        OneshotPtcl oneshotPtcl = gameObject.GetComponent<OneshotPtcl>();
        if (oneshotPtcl == null)
        {
            oneshotPtcl = gameObject.AddComponent<OneshotPtcl>();
        }
        oneshotPtcl.callback = callback;
        // Following also needs transform: a null transform leaves constraint null, and LateUpdate
        // then does nothing.
        if (constraintToTransform)
        {
            oneshotPtcl.constraint = transform;
        }
        return oneshotPtcl;
    }

    public void SetCallBack(OneshotPtcl.OnFinish callback)
    {
        this.callback = callback;
    }

    private void Awake()
    {
        this.particle = base.GetComponentInChildren<ParticleSystem>();
        // Without a particle, currentStartDelay stays 0, so Update runs the callback and destroys
        // the object on its first frame.
        if (this.particle == null)
        {
            return;
        }
        if (this.startDelay > 0f)
        {
            this.currentStartDelay = this.startDelay;
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// While the delay counts down, the effect is held paused. Playback starts on the frame the
    /// delay reaches zero.
    /// </summary>
    private void Update()
    {
        if (this.currentStartDelay > 0f)
        {
            this.currentStartDelay -= Time.deltaTime;
            if (this.currentStartDelay <= 0f)
            {
                this.particle.Play(true);
            }
            else
            {
                this.particle.Pause(true);
                return;
            }
        }
        if (this.particle == null || !this.particle.isPlaying)
        {
            if (this.callback != null)
            {
                this.callback();
            }
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    private void LateUpdate()
    {
        if (this.constraint == null)
        {
            return;
        }
        base.transform.position = this.constraint.position;
        base.transform.rotation = this.constraint.rotation;
    }
}
