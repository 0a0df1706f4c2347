/*
 * A ball that can move in a straight line over 0.75 seconds. AnimateTo turns off its collider and
 * physics and detaches it from its parent. Update then lerps it to the target and calls the
 * optional callback once. ResetObj restores collider and physics; nothing here calls it after a
 * move.
 */
using UnityEngine;

using System;

namespace ZaldaTix.RollyBalls {
  [RequireComponent(typeof(SphereCollider))]
  [RequireComponent(typeof(Rigidbody))]
  public class Sphere : MonoBehaviour {

    private bool isAnimating = false;

    private Vector3 fromPos = Vector3.zero;
    private Vector3 toPos = Vector3.zero;
    private float timer = 0;

    private Action finishedCallback = null;

    public int Index { get; set; }

    public int LevelObjIndex { get; set; }

    private void Update() {
      if (isAnimating) {
        timer += Time.deltaTime;

        // Clamping to 0.75 makes the last lerp land exactly on toPos. For example, a timer of 0.8
        // is clamped, giving t = 1.
        if (timer >= 0.75f) {
          timer = 0.75f;
          isAnimating = false;
        }

        transform.position = Vector3.Lerp(fromPos, toPos, timer / 0.75f);

        // The callback runs on the same frame the final position is set.
        if (!isAnimating && finishedCallback != null) {
          finishedCallback();
        }
      }
    }

    public void SetMaterial(Material material) {
      gameObject.GetComponent<MeshRenderer>().material = material;
    }

    public void ResetObj() {
      GetComponent<SphereCollider>().enabled = true;
      GetComponent<Rigidbody>().isKinematic = false;
    }

    public void AnimateTo(Vector3 toPosition, Action finished = null) {
      isAnimating = true;

      fromPos = transform.position;
      toPos = toPosition;
      timer = 0;

      GetComponent<SphereCollider>().enabled = false;
      GetComponent<Rigidbody>().isKinematic = true;

      // With worldPositionStays false the world position would shift, so the next line restores it
      // from fromPos.
      transform.SetParent(null, false);
      transform.position = fromPos;

      finishedCallback = finished;
    }

  }
}
