/*
 * Relays trigger entries. It calls OnSphereCollided only when the entering collider has a Sphere
 * whose LevelObjIndex matches this one's, and does nothing if no callback is set.
 */
using System;
using UnityEngine;

namespace ZaldaTix.RollyBalls {
  public class OutsideCollider : MonoBehaviour {

    public int LevelObjIndex { get; set; }
    public Action<Sphere> OnSphereCollided { get; set; }

    private void OnTriggerEnter(Collider other) {
      if (OnSphereCollided != null) {
        Sphere sphere = other.GetComponent<Sphere>();

        if (sphere != null && sphere.LevelObjIndex == LevelObjIndex) {
          OnSphereCollided(sphere);
        }
      }
    }

  }
}
