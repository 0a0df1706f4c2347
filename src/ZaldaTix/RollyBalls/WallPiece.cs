/*
 * A wall segment that forwards Unity's mouse enter, over and exit events to its callbacks, passing
 * itself. LevelIndex, SectionIndex, PieceType and IsRemoved are plain data for the handlers.
 */
using UnityEngine;

using System;

namespace ZaldaTix.RollyBalls {
  public class WallPiece : MonoBehaviour {

    public int LevelIndex { get; set; }
    public int SectionIndex { get; set; }
    public Type PieceType { get; set; }

    public bool IsRemoved { get; set; }

    public Action<WallPiece> OnMouseEnterPiece { get; set; }
    public Action<WallPiece> OnMouseOverPiece { get; set; }
    public Action<WallPiece> OnMouseExitPiece { get; set; }

    private MeshRenderer meshRenderer = null;

    private void Start() {
      meshRenderer = gameObject.GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// The callbacks are invoked without a null check, so each must be assigned before the pointer
    /// reaches the piece.
    /// </summary>
    private void OnMouseEnter() {
      OnMouseEnterPiece(this);
    }

    private void OnMouseOver() {
      OnMouseOverPiece(this);
    }

    private void OnMouseExit() {
      OnMouseExitPiece(this);
    }

    /// <summary>
    /// meshRenderer is set in Start, so this must not be called before Start has run.
    /// </summary>
    public void SetMaterial(Material material) {
      meshRenderer.material = material;
    }

    public enum Type {
      Circle, Straight
    }

  }
}
