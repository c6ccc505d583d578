/*
 * Unity component whose Start and Update are empty, so it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MenuBack : MonoBehaviour
{
	void Start()
	{
		
	}

	void Update()
	{
		
	}
}
