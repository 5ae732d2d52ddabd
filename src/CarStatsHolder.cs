using UnityEngine;

/// <summary>
/// A car's stats table, one entry per car level.
/// </summary>
public class CarStatsHolder : ScriptableObject
{
    #region VARIABLES
    public CarStats[] level;
    #endregion
}
