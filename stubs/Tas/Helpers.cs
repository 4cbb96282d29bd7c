// Stand-in for the TAS SDK (test automation): screen-rect helper and the SDK's Singleton name.
using System;
using UnityEngine;

namespace Tas.Helpers
{
    public static class UGUIPositionHelper
    {
        /// <summary>
        /// x, y, width, height of the box around the RectTransform's world corners; zeros without one.
        /// </summary>
        public static double[] GetUGUIScreenRect(GameObject gameObject)
        {
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            if (rectTransform == null)
            {
                return new double[4];
            }
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Vector3 corner in corners)
            {
                minX = Math.Min(minX, corner.x);
                minY = Math.Min(minY, corner.y);
                maxX = Math.Max(maxX, corner.x);
                maxY = Math.Max(maxY, corner.y);
            }
            return new double[] { minX, minY, maxX - minX, maxY - minY };
        }

        public static double[] GetUGUIScreenPosition(double[] rect)
        {
            return new double[] { rect[0] + rect[2] / 2, rect[1] + rect[3] / 2 };
        }
    }

    /// <summary>
    /// The game's Singleton under the SDK's name, so both names reach the same instance.
    /// </summary>
    public class Singleton<T> : global::Singleton<T> where T : MonoBehaviour
    {
    }
}
