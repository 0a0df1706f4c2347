/*
 * Holds two GameObject references, active and completed; it has no behaviour of its own.
 */
using UnityEngine;

namespace ZaldaTix.RollyBalls {
  public class LevelNotch : MonoBehaviour {

    public GameObject active;
    public GameObject completed;
  }
}
