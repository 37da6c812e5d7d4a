// Stands in for the Energy Bar Toolkit asset's EnergyBar: it keeps the values it is given.
using UnityEngine;

public class EnergyBar : MonoBehaviour
{
    public int valueMax;
    public int valueCurrent;

    public void SetValueMax(int value)
    {
        valueMax = value;
    }
    public void SetValueCurrent(int value)
    {
        valueCurrent = value;
    }
}
