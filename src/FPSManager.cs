/*
 * Exposes the most recently awakened FPSManager through the static Instance property, which Awake
 * assigns.
 */
using UnityEngine;

public class FPSManager : MonoBehaviour
{
    public static FPSManager Instance
    {
        get;
        private set;
    }

    public void RequestLowFPS()
    {
    }

    private void Awake()
    {
        FPSManager.Instance = this;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
