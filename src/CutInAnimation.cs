/*
 * Each frame, checks whether the Animator's current layer-0 state has played through once. When it
 * has, it calls the optional callback with true and destroys the object.
 */
using UnityEngine;

public class CutInAnimation : MonoBehaviour {

    public delegate void FinishCallbackFunc(bool destroy);
    public FinishCallbackFunc callback { get; set; }

    // Use this for initialization
    void Start () {
    }
    
    // Update is called once per frame
    void Update ()
    {
        Animator animator = GetComponent<Animator>();

        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
        {
            if (callback != null)
            {
                Dbg.Log("cutin destroy");
                callback(true); 
            }
            Destroy(gameObject);
        }
    }
}
