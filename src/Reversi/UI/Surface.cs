using Reversi.Model;
using UnityEngine;

namespace Reversi.UI
{
    /// <summary>
    /// One board square; its child images are named after the PieceType they show.
    /// </summary>
    public class Surface : MonoBehaviour
    {
        public void ShowPiece(PieceType pieceType)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(child.name == pieceType.ToString());
            }
        }
    }
}
