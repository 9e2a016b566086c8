/*
 * Throws on every Update and names the parent and the object, so any leftover instance of this
 * component gets reported.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlantsGame
{
    public class ProxyPhysics : MonoBehaviour
    {
	    private void Update()
	    {
		    throw new Exception(
			    "ProxyPhysics is deprecated. Remove the ProxyPhysics component from " + transform.parent.name +
			    "/" + name);
	    }
    }
}
