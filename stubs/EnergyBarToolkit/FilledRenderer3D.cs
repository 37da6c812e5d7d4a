// Stands in for the Energy Bar Toolkit asset's FilledRenderer3D: it keeps the bar's colour.
using UnityEngine;

namespace EnergyBarToolkit
{
    public class FilledRenderer3D : MonoBehaviour
    {
        public Color textureBarColor;
    }
}
