using UnityEngine;

/// <summary>
/// A car asset; its name is the id that the game server uses for it.
/// </summary>
public class Car : ScriptableObject
{
    #region VARIABLES
    public Sprite carIcon;
    public CarStatsHolder carstatsHolder;
    public int CarLevel;
    public bool SelectedCar;
    #endregion
}
